using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ZALRIVO.PG5.Fupla.Model.Core.IdAllocators;
using ZALRIVO.PG5.Fupla.Model.Core.NetworkLabelHandling;
using ZALRIVO.PG5.Fupla.Model.Core.Serialization;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;
using ZALRIVO.PG5.Fupla.Services.ProbeFileValues;
using ZALRIVO.PG5.Fupla.Services.ReportHandling;

namespace ZALRIVO.PG5.Fupla.Model.Core
{
	/// <summary> Représente une Sonde </summary>
	[DebuggerDisplay("Probe {(int)Id}: ({Position.X}, {Position.Y})")]
	public class Probe : PropertyContainer, ISurfaceModelElement, IConnectedModelElement
	{
		/// <summary> Description du format d'affichage de la valeur </summary>
		public DisplayFormat DisplayFormat { get; private set; }

		/// <summary> Nombre de décimales </summary>
		public int Decimals { get; private set; }

		/// <summary> Position dans la page </summary>
		public Point Position { get; private set; }

		/// <summary> Largeur de la sonde </summary>
		public uint Width
		{
			get; private set;
		}

		/// <summary> Hauteur de la sonde </summary>
		public uint Height
		{
			get; private set;
		}

		/// <summary> Retourne l'identifiant du parent </summary>
		public FuplaId ParentId
		{
			get; set;
		}

		/// <summary> Retourne si l'élément est rattaché au contenu de la page </summary>
		public bool RelatesToPageContent
		{
			get
			{
				return true;
			}
		}

		/// <summary> Retourne le rectangle englobant de la sonde </summary>
		public Rect BoundingRect
		{
			get
			{
				// Position is the centre of the probe, so the box reaches half the width and
				// height either side; the default 5 x 2 probe at (10, 10) gives Rect(8, 9, 5, 2),
				// integer division dropping the odd half.
				return new Rect(
					Position.X - (int)Width / 2, Position.Y - (int)Height / 2,
					(int)Width, (int)Height);
			}
		}

		/// <summary> retourne la couche à laquelle appartient un élément du schéma </summary>
		public CollisionLayer Layer { get { return CollisionLayer.Layer1; } }

		/// <summary> retourne vrai si l'élément est intéractif avec l'utilisateur </summary>
		public bool IsUserSelectable
		{
			get
			{
				return true;
			}
		}

		/// <summary> retourne la référence sur le point par lequel l'élément est associé à un réseau </summary>
		public ConnectionPoint TestPoint
		{
			get
			{
				return _testPoint;
			}

			private set
			{
				// Setting null detaches the probe from its current point and clears the reference,
				// so it belongs to no network.
				if( value == null )
				{
					if( _testPoint != null )
					{
						_testPoint.Remove( this );
						_testPoint = null;
					}
				}
				else
				{
					// Leaving the old point before joining the new one keeps the probe registered
					// on at most one connection point; reassigning the same point skips the
					// removal and only calls Add again.
					if( _testPoint != null && !Equals( _testPoint, value ) )
					{
						_testPoint.Remove( this );
					}

					_testPoint = value;
					_testPoint.Add( this );
				}
			}
		}

		/// <summary> Moves the probe from the given point to the new one; null when it is not on the given point </summary>
		public ConnectionPoint ReplaceConnectionPoint( ConnectionPoint connectionPoint, ConnectionPoint newConnectionPoint )
		{
			if( TestPoint != connectionPoint )
				return null;
			TestPoint = newConnectionPoint;
			return connectionPoint;
		}

		/// <summary> Retourne l'identifiant du réseau testé </summary>
		public FuplaId TestNetworkId
		{
			get
			{
				// The tested network is taken from ParentId, which callers must set; nothing here
				// derives it from TestPoint.
				return ParentId;
			}
		}

		/// <summary> Retourne si la sonde est marquée comme supprimée </summary>
		public bool IsDeleted
		{
			get;
			private set;
		}

		private ConnectionPoint _testPoint;

		/// <summary> Constructeur </summary>
		public Probe( Point position, DisplayFormat format, int nbDecimals, ConnectionPoint testPoint ) :
			this( position, format, nbDecimals )
		{
			// Going through the setter rather than the field makes the probe register itself on
			// the connection point.
			TestPoint = testPoint;
		}

		/// <summary> Constructeur </summary>
		public Probe( Point position, DisplayFormat format, int nbDecimals )
		{
			Position = position;
			DisplayFormat = format;
			Decimals = nbDecimals;
			// A new probe always starts at 5 x 2 units; registered properties can change this
			// later.
			Width = 5;
			Height = 2;
			RegisterProperties();
		}

		/// <summary> Libérer les ressources </summary>
		public void Dispose()
		{
		}

		/// <summary> Enregistrer les propriétés </summary>
		private void RegisterProperties()
		{
			// The setters convert or cast raw objects, so a value of the wrong type throws here
			// rather than being ignored.
			RegisterProperty( CorePropertyTag.Width,
				( id, obj ) => Width = Convert.ToUInt32( obj ),
				id => Width );
			RegisterProperty( CorePropertyTag.Height,
				( id, obj ) => Height = Convert.ToUInt32( obj ),
				id => Height );
			RegisterProperty( CorePropertyTag.DisplayFormat,
				( id, obj ) => DisplayFormat = (DisplayFormat)obj,
				id => DisplayFormat );
			RegisterProperty( CorePropertyTag.Decimals,
				( id, obj ) => Decimals = (int)obj,
				id => Decimals );
		}

		/// <summary> Événement: gestion de l'événement de déplacement </summary>
		public event MovedPositionEventHandler MovedPosition;

		/// <summary> Suppression / récupération de l'élément du modèle </summary>
		/// <param name="delete"> true en cas de suppression </param>
		/// <param name="deletedScopes"> spécifie les scopes à tester pour vérifier l'état supprimé </param>
		public void Delete( bool delete, IEnumerable<SymbolScope> deletedScopes )
		{
			// Deletion only sets a flag; the probe stays attached to its connection point and can
			// be restored with delete false.
			IsDeleted = delete;
		}

		/// <summary> Déplace l'élément du décalage indiqué </summary>
		public void ShiftPosition( Point offset, bool shiftChildElements )
		{
			Position += offset;

			if( MovedPosition != null )
			{
				// Listeners receive only the Id and must read the new Position themselves.
				MovedPosition( Id );
			}
		}

		/// <summary> met à jour la position de l'élément </summary>
		public void SetPosition( Point position )
		{
			Position = position;

			if( MovedPosition != null )
			{
				MovedPosition( Id );
			}
		}
		public IModelElement DeepCopy( DeepCopyContext context )
		{
			var deepCopy = (Probe)DeepCopy();
			// Properties are registered again so that the copy's accessors set and read the copy's
			// fields instead of the source's.
			deepCopy.RegisterProperties();

			return deepCopy;
		}

		/// <summary> mettre à jour l'allocateur des macros </summary>
		public void SetMacroIdAllocator( IMacroIdAllocator macroIdAllocator )
		{
		}

		/// <summary> mettre à jour les réference sur une macro </summary>
		public void UpdateMacroIdReferences( bool add )
		{
		}

		/// <summary> mettre à jour le gestionnaire des symboles </summary>
		public void SetSymbolManager( ISymbolsManager symbolMgr )
		{
		}

		/// <summary> mettre à jour l'allocateur des étiquettes </summary>
		public void SetNetworkLabelManager( INetworkLabelManager networkLabelMgr )
		{
		}

		/// <summary> mettre à jour les réference sur les étiquettes </summary>
		public void UpdateNetworkLabelsReferences( bool add )
		{
		}

		/// <summary> Mettre à jour les étiquettes utilisés dans l'élément au vu des nouveaux identifiants des étiquettes_d'une_page </summary>
		public void UpdateNetworkLabelIds( IDictionary<LabelId, LabelId> labelIdConversionDictionary )
		{
		}

		/// <summary> Mettre à jour les symbols utilisés dans l'élément </summary>
		public void UpdateSymbolsReferences( bool add, IEnumerable<SymbolScope> managedScopes = null )
		{
		}

		/// <summary> Annuler tous les symbols prédéfinis </summary>
		public void ResetPredefinedSymbolsReferences()
		{
		}

		/// <summary> Mettre à jour les symbols utilisés dans l'élément </summary>
		public void UpdateSymbolId( IDictionary<int, int> symbolIdConversionDictionary )
		{
		}

		/// <summary> Retourner tous les éléments utilisant un symbole spécifique </summary>
		public IEnumerable<FuplaId> EnumerateElementsIdsUsingSymbol( int symbolId )
		{
			yield break;
		}

		/// <summary> Retourner les identifiants des items conteneurs de symboles </summary>
		public IEnumerable<Tuple<FuplaId, ItemId>> EnumerateSymbolContainerItemIds()
		{
			yield break;
		}

		/// <summary> Retourner toutes les étiquettes utilisées dans l'élément </summary>
		public IEnumerable<LabelId> EnumerateUsedNetworkLabelIds()
		{
			return Enumerable.Empty<LabelId>();
		}

		/// <summary> retourner tous les symbols utilisés dans l'élément </summary>
		public IEnumerable<int> EnumerateUsedSymbolIds()
		{
			yield break;
		}

		/// <summary> retourner l'identifiant du symbol utilisé dans un item spécifique de l'élément </summary>
		public int GetUsedSymbolId( FuplaId eltId, ItemId itemId )
		{
			return 0;
		}

		/// <summary> retourner tous les symbols prédéfini utilisés dans l'élément </summary>
		public IEnumerable<int> EnumerateUsedPredefinedSymbolIds()
		{
			yield break;
		}

		/// <summary> retourner vrai si le symbole est compatible avec le média spécifié </summary>
		public bool IsCompatibleSymbolMedia( FuplaId eltId, ItemId itemId, SymbolMediaType symbolMedia )
		{
			return false;
		}

		/// <summary> retourner le média par défaut d'un item </summary>
		public SymbolMediaType GetDefaultSymbolMedia( FuplaId eltId, ItemId itemId )
		{
			return SymbolMediaType.None;
		}

		/// <summary> retourner le type de média spécifié par le contexte </summary>
		public SymbolMediaType GetContextSymbolMedia( FuplaId eltId, ItemId itemId )
		{
			return SymbolMediaType.None;
		}

		/// <summary> mettre à jour les points de connexions avec ceux composés durant la copie </summary>
		public void UpdateConnectionPoints( Dictionary<ConnectionPoint, ConnectionPoint> newConnectionPoints )
		{
			if( TestPoint == null )
			{
				return;
			}

			ConnectionPoint newConnectionPoint;

			// A point absent from the map keeps the old reference, so the copy stays linked to the
			// original network.
			if( newConnectionPoints.TryGetValue( TestPoint, out newConnectionPoint ) )
			{
				TestPoint = newConnectionPoint;
			}
		}

		/// <summary> énumérer les points de connexions liés à l'élément </summary>
		public IEnumerable<ConnectionPoint> EnumerateConnectionPoints()
		{
			if( TestPoint != null )
			{
				yield return TestPoint;
			}
		}

		/// <summary> Accepter le visiteur pour la sérialisation d'un modèle </summary>
		public void Accept( IFuplaModelVisitor visitor )
		{
			// Deleted probes are skipped, so they are never written out.
			if( IsDeleted )
			{
				return;
			}

			visitor.VisitProbe( this );
		}

		/// <summary> Retourne vrai si l'élément est destiné à un usage interne du modèle </summary>
		public bool IsModelInternal
		{
			get
			{
				return false;
			}
		}
	}
}
