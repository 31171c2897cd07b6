using System.Collections.Generic;

namespace ZALRIVO.PG5.Fupla.Services.DataStructures
{
    /// <summary>
    /// A node of a graph: a value and its neighbours.
    /// </summary>
    public class GraphNode<T>
    {
        public GraphNode( T value )
        {
            Value = value;
            Neighbors = new List<GraphNode<T>>();
        }

        public T Value { get; private set; }
        public IList<GraphNode<T>> Neighbors { get; private set; }
    }

    /// <summary>
    /// An undirected graph whose nodes are found by their values.
    /// </summary>
    public class DictionaryGraph<T>
    {
        public DictionaryGraph()
        {
            Nodes = new Dictionary<T, GraphNode<T>>();
        }

        public Dictionary<T, GraphNode<T>> Nodes { get; private set; }

        /// <summary>
        /// Adds a node for the value, unless the value has one already.
        /// </summary>
        public void AddNode( T value )
        {
            if ( !Nodes.ContainsKey( value ) ) {
                Nodes.Add( value, new GraphNode<T>( value ) );
            }
        }

        public bool Contains( T value )
        {
            return Nodes.ContainsKey( value );
        }

        /// <summary>
        /// The node of the value; null when it has none.
        /// </summary>
        public GraphNode<T> GetNode( T value )
        {
            GraphNode<T> node;
            return Nodes.TryGetValue( value, out node ) ? node : null;
        }

        public void AddUndirectedEdge( GraphNode<T> first, GraphNode<T> second )
        {
            if ( !first.Neighbors.Contains( second ) ) {
                first.Neighbors.Add( second );
            }
            if ( !second.Neighbors.Contains( first ) ) {
                second.Neighbors.Add( first );
            }
        }
    }
}
