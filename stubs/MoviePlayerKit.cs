// Stand-in for the maker's TELTATRO.MoviePlayerKit, which can't be had: a plain renderer that
// draws the original image and each overlay shape as a filled rectangle of its colour. Only the
// members that CaptureCompilerKit calls.

#region Using directives

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;
using System.Xml;

using TELTATRO.CoreKit;
using TELTATRO.XmlKit;
using TELTATRO.XmlConditionsKit;
using TELTATRO.CaptureEditorApi;

#endregion

namespace TELTATRO.MoviePlayerKit
{
	public interface IDrawContextRenderable
	{
		Size DrawingSize { get; }
	}

	public class DrawContext
	{
		public DrawContext( Graphics graphics )
		{
			Graphics = graphics;
		}

		internal Graphics Graphics { get; private set; }
		public ExecContext ExecContext { get; set; }
		public bool Printing { get; set; }

		public TextRenderingHint TextRenderingHint
		{
			get { return Graphics.TextRenderingHint; }
			set { Graphics.TextRenderingHint = value; }
		}

		public event Action<PointF[], IUrl> OnAddHyperlink;

		internal void AddHyperlink( PointF[] polygon, IUrl target )
		{
			if ( OnAddHyperlink != null )
			{
				OnAddHyperlink( polygon, target );
			}
		}
	}

	public class LayerCollection
	{
		public List<Shape> AllNormalShapes { get; } = new List<Shape>();
	}

	public class Shape
	{
		internal Rectangle mBounds;
		internal Color mColor;
		internal Url mHyperlink;
		internal int mPlace;

		public string Name { get; set; }
		public MadCapDrawRenderer EmbeddedShapes { get; set; }
		public IUrl AutoHyperlink { get; set; }

		// <summary>
		// The name; a shape without one is first named after its place, e.g. "Shape2".
		// </summary>
		public string AquireName()
		{
			if ( string.IsNullOrEmpty( Name ) )
			{
				Name = "Shape" + mPlace;
			}
			return Name;
		}
	}

	public class ImageShape : Shape, IDisposable
	{
		XmlNode mNode;
		Image mImage;

		public ImageShape( XmlNode node )
		{
			mNode = node;
		}

		public bool IsBackground { get; set; }

		// <summary>
		// Decodes the node's base64 text into the image; empty text gives none.
		// </summary>
		public void Init()
		{
			if ( mNode.InnerText.Trim().Length > 0 )
			{
				mImage = new Bitmap( new MemoryStream( Convert.FromBase64String( mNode.InnerText ) ) );
			}
		}

		internal void Draw( Graphics graphics )
		{
			if ( mImage != null )
			{
				graphics.DrawImage( mImage, new Rectangle( Point.Empty, mImage.Size ) );
			}
		}

		public void SaveBitmap( Bitmap bitmap, IUrl url, string medium, bool overrideWatermark, bool isWebFormat )
		{
			Save( bitmap, url );
		}

		// <summary>
		// Saves in the format of the url's extension: png, jpg, gif or bmp.
		// </summary>
		internal static void Save( Bitmap bitmap, IUrl url )
		{
			ImageFormat format = ImageFormat.Png;
			switch ( url.Extension.ToLowerInvariant() )
			{
				case "jpg": format = ImageFormat.Jpeg; break;
				case "gif": format = ImageFormat.Gif; break;
				case "bmp": format = ImageFormat.Bmp; break;
			}
			bitmap.Save( url.ToFileSystemPath(), format );
		}

		public void Dispose()
		{
			if ( mImage != null )
			{
				mImage.Dispose();
			}
		}
	}

	public class MadCapDrawRenderer : IDrawContextRenderable, IDisposable
	{
		ImageShape mBackground;

		public Size DrawingSize { get; private set; }
		public ExecContext ExecContext { get; set; }
		public bool ForPrint { get; set; }
		public ConditionApplyer ConditionApplyer { get; set; }
		public VariableFormatter VariableFormatter { get; set; }
		public LayerCollection Layers { get; } = new LayerCollection();

		// <summary>
		// Loads the property file of the image at url.
		// </summary>
		public void Load( IUrl url )
		{
			XmlDocument doc = new XmlDocument();
			XmlDocumentWrapper.Load( doc, FileSystem.Shared.GetFilePropertyFile( url ) );
			Load( doc );
		}

		public void Load( XmlDocument doc )
		{
			XmlNode overlay = doc.DocumentElement.LookupChild( "ImageOverlay" );
			DrawingSize = new Size( ReadInt( overlay, "Width" ), ReadInt( overlay, "Height" ) );
			XmlNode original = overlay.LookupChild( "OriginalImage" );
			if ( original != null )
			{
				mBackground = new ImageShape( original );
				mBackground.IsBackground = true;
				mBackground.Init();
			}
			LoadShapes( overlay );
		}

		void LoadShapes( XmlNode parent )
		{
			foreach ( XmlNode node in parent.SelectNodes( "Shape" ) )
			{
				Shape shape = new Shape();
				shape.mPlace = Layers.AllNormalShapes.Count + 1;
				shape.Name = ( (XmlElement) node ).GetAttribute( "Name" );
				shape.mBounds = new Rectangle( ReadInt( node, "Left" ), ReadInt( node, "Top" ), ReadInt( node, "Width" ), ReadInt( node, "Height" ) );
				shape.mColor = ColorTranslator.FromHtml( ( (XmlElement) node ).GetAttribute( "Color" ) );
				string link = ( (XmlElement) node ).GetAttribute( "Hyperlink" );
				if ( link.Length > 0 )
				{
					shape.mHyperlink = new Url( link );
					shape.mHyperlink.Target = ReadText( node, "Target" );
					shape.mHyperlink.Title = ReadText( node, "Title" );
					shape.mHyperlink.OpenAs = ReadText( node, "Alt" );
				}
				if ( node.SelectSingleNode( "Shape" ) != null )
				{
					MadCapDrawRenderer embedded = new MadCapDrawRenderer();
					embedded.DrawingSize = shape.mBounds.Size;
					embedded.ForPrint = ForPrint;
					embedded.ExecContext = ExecContext;
					embedded.ConditionApplyer = ConditionApplyer;
					embedded.VariableFormatter = VariableFormatter;
					embedded.LoadShapes( node );
					shape.EmbeddedShapes = embedded;
				}
				Layers.AllNormalShapes.Add( shape );
			}
		}

		static int ReadInt( XmlNode node, string name )
		{
			string text = ( (XmlElement) node ).GetAttribute( name );
			return text.Length > 0 ? int.Parse( text ) : 0;
		}

		static string ReadText( XmlNode node, string name )
		{
			XmlAttribute attribute = node.Attributes[ name ];
			return attribute != null ? attribute.Value : null;
		}

		public void PaintBackground( DrawContext context )
		{
			context.Graphics.Clear( Color.White );
		}

		public void DrawBackgroundImage( DrawContext context )
		{
			if ( mBackground != null )
			{
				mBackground.Draw( context.Graphics );
			}
		}

		// <summary>
		// Draws each shape as a filled rectangle and adds the four corners of each linked one.
		// </summary>
		public void DrawLayers( DrawContext context )
		{
			foreach ( Shape shape in Layers.AllNormalShapes )
			{
				Rectangle r = shape.mBounds;
				using ( Brush brush = new SolidBrush( shape.mColor ) )
				{
					context.Graphics.FillRectangle( brush, r );
				}
				IUrl link = shape.AutoHyperlink ?? shape.mHyperlink;
				if ( link != null )
				{
					context.AddHyperlink( new PointF[] { new PointF( r.Left, r.Top ), new PointF( r.Right, r.Top ), new PointF( r.Right, r.Bottom ), new PointF( r.Left, r.Bottom ) }, link );
				}
			}
		}

		public Bitmap ProcessBitmap( Bitmap bitmap )
		{
			return bitmap;
		}

		public void SaveBitmap( Bitmap bitmap, IUrl url, string medium, bool isWebFormat )
		{
			ImageShape.Save( bitmap, url );
		}

		public void Dispose()
		{
			if ( mBackground != null )
			{
				mBackground.Dispose();
			}
		}
	}

	// <summary>
	// Paints a renderer's drawing over a background image into a new bitmap.
	// </summary>
	public class BitmapPainter : IDisposable
	{
		MadCapDrawRenderer mRenderer;
		bool mOwnsRenderer;
		IUrl mResolveUrl;
		ImageShape mBackground;

		public BitmapPainter( MadCapDrawRenderer renderer, IUrl url, IUrl resolveUrl, ImageShape background )
		{
			mOwnsRenderer = renderer == null;
			if ( mOwnsRenderer )
			{
				renderer = new MadCapDrawRenderer();
				renderer.Load( url );
			}
			mRenderer = renderer;
			mResolveUrl = resolveUrl;
			mBackground = background;
		}

		public Bitmap CreateBitmap()
		{
			Size size = mRenderer.DrawingSize;
			if ( size.Width == 0 || size.Height == 0 )
			{
				size = ImageHelper.GetPixelSize( mResolveUrl );
			}
			Bitmap bitmap = new Bitmap( size.Width, size.Height );
			using ( Graphics graphics = Graphics.FromImage( bitmap ) )
			{
				DrawContext context = new DrawContext( graphics );
				mRenderer.PaintBackground( context );
				mBackground.Draw( graphics );
				mRenderer.DrawLayers( context );
			}
			return bitmap;
		}

		public void Dispose()
		{
			if ( mOwnsRenderer )
			{
				mRenderer.Dispose();
			}
		}
	}
}
