/*
 * Maps a graphic class to its model class by resolving the given full class name in the executing
 * assembly. An unknown name throws ArgumentException when the attribute is constructed.
 */
using System;
using System.Reflection;

namespace ZALRIVO.PG5.Fupla.Model.CoreGraphic
{
    [AttributeUsageAttribute(AttributeTargets.All)]
    internal class RelatedModelAttribute : Attribute
    {
        public Type ModelType { get; private set; }

        public RelatedModelAttribute ( string className )
        {
            this.ModelType = Assembly.GetExecutingAssembly().GetType( className );
            if ( this.ModelType == null ) {
                throw new ArgumentException( string.Format( "Unknown class {0}", className ) );
            }
        }
    }
}
