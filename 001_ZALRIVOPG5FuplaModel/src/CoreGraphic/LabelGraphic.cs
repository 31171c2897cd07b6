/*
 * Copies a Comment's id, position, text, expanded state and selectability into a read-only display
 * object; the context argument is not used.
 */
using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;

namespace ZALRIVO.PG5.Fupla.Model.CoreGraphic
{
    [RelatedModel( "ZALRIVO.PG5.Fupla.Model.Core.Comment" )]
    public class LabelGraphic : IGraphicElement
    {
        public FuplaId Id { get; private set; }
        public Point Position { get; private set; }
        public bool Expanded { get; private set; }
        public string Text { get; private set; }
        public bool IsUserSelectable { get; private set; }

        public LabelGraphic( Comment comment, InstanciationContext context )
        {
            this.Id = comment.Id;
            this.Position = comment.Position;
            this.Text = comment.Text;
            this.Expanded = comment.Expanded;
            this.IsUserSelectable = comment.IsUserSelectable;
        }
    }
}
