/*
 * Writes a capture as a picture plus an XHTML page that shows the picture with an image map of its
 * hyperlinks. Compile1 creates the target folder and works out the file names. It then renders
 * each shape that holds nested shapes into its own picture and page in a side folder, pointing the
 * shape at that page, and renders the whole capture last. CompileShapes draws the background and
 * layers into a bitmap while the draw context reports hyperlink polygons, which become area
 * elements.
 */
#region Using directives

using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Xml;
using System.Drawing;
using System.Drawing.Text;

using TELTATRO.CoreKit;
using TELTATRO.AppKit;
using TELTATRO.CssKit;
using TELTATRO.MoviePlayerKit;
using TELTATRO.XmlKit;

#endregion

namespace TELTATRO.CaptureCompilerKit
{
	public class HtmlCaptureCompiler : CaptureCompiler
	{
		IUrl mHtmlFile;
		IUrl mBitmapFile;

		string mBitmapExtension;
		bool mSaveHtmlFile;

		/// <summary>
		/// These maps are filled by ComputeFilesToGenerate and read by Compile1, keyed by shape.
		/// Compile1 therefore needs that call to have run over the same Layers.
		/// </summary>
		Dictionary<Shape, IUrl> mEmbeddedBitmapFiles = new Dictionary<Shape, IUrl>();
		Dictionary<Shape, IUrl> mEmbeddedHtmlFiles = new Dictionary<Shape, IUrl>();

		public HtmlCaptureCompiler()
		{
			mSaveHtmlFile = true;
		}

		public IUrl BitmapFile
		{
			get { return mBitmapFile; }
			set { mBitmapFile = value; }
		}

		public IUrl HtmlFile
		{
			get { return mHtmlFile; }
			set { mHtmlFile = value; }
		}

		public bool SaveHtmlFile
		{
			get { return mSaveHtmlFile; }
			set { mSaveHtmlFile = value; }
		}

		public override UrlList ComputeFilesToGenerate()
		{
			string targetName = TargetName;
			// A Profile's export format takes precedence over ImageExtension.
			if ( Profile == null )
			{
				mBitmapExtension = ImageExtension;
			}
			else
			{
				mBitmapExtension = Profile.ExportFormat;
			}
			// Any other format keeps its name as part of the file names and falls back to png,
			// e.g. "tif" gives "Shot.tif.png" and "Shot.tif.htm"; TargetName itself is unchanged.
			if (	mBitmapExtension != "png" &&
					mBitmapExtension != "jpg" &&
					mBitmapExtension != "gif" &&
					mBitmapExtension != "bmp")
			{
				targetName = TargetName + "." + mBitmapExtension;
				mBitmapExtension = "png";
			}

			// Both files share a base name in TargetFolder; for example, TargetName "Shot" with
			// jpg gives Shot.jpg and Shot.htm. The fields set here are the main outputs used by
			// Compile1.
			mBitmapFile = TargetFolder.AddFile( targetName, mBitmapExtension );
			mHtmlFile = TargetFolder.AddFile( targetName, "htm" );

			UrlList files = new UrlList();
			files.Add( mBitmapFile.ToUrl() );
			files.Add( mHtmlFile.ToUrl() );

			// Each shape with nested shapes gets its own picture and page in
			// "<target name>_Embedded", named by the shape; shapes acquiring the same name map to
			// the same files.
			foreach ( Shape shape in Layers.AllNormalShapes )
			{
				if ( shape.EmbeddedShapes != null )
				{
					string embeddedFileBaseName = shape.AquireName();
					IUrl folder = TargetFolder.AddFolder( targetName + "_Embedded" );

					IUrl embeddedBitmapFile = folder.AddFile( embeddedFileBaseName, mBitmapExtension );
					IUrl embeddedHtmlFile = folder.AddFile( embeddedFileBaseName, "htm" );

					mEmbeddedBitmapFiles[ shape ] = embeddedBitmapFile;
					mEmbeddedHtmlFiles[ shape ] = embeddedHtmlFile;

					files.Add( embeddedBitmapFile.ToUrl() );
					files.Add( embeddedHtmlFile.ToUrl() );
				}
			}

			return files;
		}

		public override void Compile1()
		{
			FileSystem.Shared.CreateDirectory( TargetFolder );

			// Called for what it sets: mBitmapFile, mHtmlFile and the embedded maps. The returned
			// list is dropped, and GeneratedFiles gets entries only as files are actually written.
			ComputeFilesToGenerate();

			foreach ( Shape shape in Layers.AllNormalShapes )
			{
				if ( shape.EmbeddedShapes != null )
				{
					IUrl bitmapFile = mEmbeddedBitmapFiles[ shape ];
					IUrl htmlFile = mEmbeddedHtmlFiles[ shape ];

					// The link is relative to the main page's folder, for example
					// "Shot_Embedded/Box1.htm". It is set before the main capture is rendered at
					// the end.
					shape.AutoHyperlink = htmlFile.ToRelative( mHtmlFile.ToFolder() );

					FileSystem.Shared.CreateDirectory( bitmapFile.ToFolder() );

					CompileShapes( shape.EmbeddedShapes, bitmapFile, htmlFile );
				}
			}

			CompileShapes( Renderer, mBitmapFile, mHtmlFile );
		}

		protected void CompileShapes( IDrawContextRenderable renderer, IUrl bitmapFile, IUrl htmlFile )
		{
			// Old outputs are removed first, so a run that stops at the size check leaves neither
			// an old picture nor an old page behind.
			FileSystem.Shared.TryDeleteFile( bitmapFile );
			FileSystem.Shared.TryDeleteFile( htmlFile );

			Size size = renderer.DrawingSize;

			XmlDocument doc = XmlDocumentWrapper.CreateEmptyMadCapXhtmlTopic( true );
			XmlElement root = doc.DocumentElement;
			XmlNode head = root.LookupChild( "head" );

			XmlNode title = head.AcquireChild( "title" );
			title.InnerText = Title;

			XmlNode body = root.LookupChild( "body" );

			body.SetStyleProperty( "padding", "0px" );
			body.SetStyleProperty( "margin", "0px" );

			XmlNode div = body.AddChild( "div" );

			XmlNode img = div.AddChild( "img" );
			// Only the file name is used, so the page expects the picture in its own folder; that
			// holds for both main and embedded pairs.
			img.SetAttribute( "src", bitmapFile.Name );
			img.SetAttribute( "usemap", "#imagemap" );
			img.SetAttribute( "width", size.Width );
			img.SetAttribute( "height", size.Height );
			img.SetStyleProperty( "border", "none" );

			// The map name matches the img usemap "#imagemap"; the hyperlink handler below fills
			// it with areas.
			XmlNode map = head.AddChild( "map" );
			map.SetAttribute( "name", "imagemap" );

			// check for reasonable size param
			if ( size.IsEmpty || size.Width == 0 || size.Height == 0 )
			{
				LogEntry entry = new LogEntry();
				entry.Subsystem = "CaptureCompiler";

				if ( ResolveUrl != null && ResolveUrl.DoesFileExist() )
				{
					entry.ErrorID = 10124;
					entry.Message = String.Format( LocalizedStrings.Get( 0, "Image {0} has invalid dimensions. Original width and height will be used." ), ResolveUrl.GetFileNameAndExtension() );

					ExecContext.LogWarning( entry );

					size = ImageHelper.GetPixelSize( ResolveUrl );
					if ( size.Width <= 0 || size.Height <= 0 )
					{
						return;
					}
					img.SetAttribute( "width", size.Width );
					img.SetAttribute( "height", size.Height );
				}
				else
				{
					entry.ErrorID = 10123;
					entry.Message = LocalizedStrings.Get( 1, "Invalid Capture image size" );

					ExecContext.LogException( entry );
					return;
				}
			}

			using ( Bitmap bmp = new Bitmap( size.Width, size.Height ) )
			{
				using ( Graphics graphics = Graphics.FromImage( bmp ) )
				{
					// Every drawing call casts the renderer, so each renderer passed in, including
					// EmbeddedShapes, must be a MadCapDrawRenderer.
					DrawContext context = new DrawContext( graphics );
					context.ExecContext = ExecContext;
					context.Printing = true;
					context.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
					((MadCapDrawRenderer) renderer).PaintBackground( context );
					((MadCapDrawRenderer) renderer).DrawBackgroundImage( context );

					// The handler is attached after the background is drawn and before DrawLayers,
					// so its areas come from the layer drawing.
					context.OnAddHyperlink += ( PointF[] polygon, IUrl target ) =>
					{
						XmlNode area = map.AddChild( "area" );
						area.SetAttribute( "href", target.ToString() );
						area.SetAttribute( "target", target.Target );
						area.SetAttribute( "title", target.Title );
						area.SetAttribute( "alt", target.OpenAs );
						area.SetAttribute( "shape", "polygon" );

						StringBuilder sb = new StringBuilder();
						foreach( PointF point in polygon )
						{
							if ( sb.Length > 0 )
							{
								sb.Append( "," );
							}

							// Points are cut to whole pixels and flattened; for example,
							// (10.7,5.2) and (40,5) give "10,5,40,5".
							sb.AppendFormat( "{0},{1}", (int) point.X, (int) point.Y );
						}
						area.SetAttribute( "coords", sb.ToString() );
					};

					((MadCapDrawRenderer) renderer).DrawLayers( context );
				}

				// The processed bitmap is what gets saved. In print mode the renderer saves it
				// using Medium and IsWebFormat; otherwise it is saved straight to the path.
				Bitmap capturedBitmap = ((MadCapDrawRenderer) renderer).ProcessBitmap( bmp );

				if ( ((MadCapDrawRenderer) renderer).ForPrint )
				{
					((MadCapDrawRenderer) renderer).SaveBitmap( capturedBitmap, bitmapFile, Medium, IsWebFormat );
				}
				else
				{
					capturedBitmap.Save( bitmapFile.ToFileSystemPath() );
				}

				GeneratedFiles.Add( bitmapFile.ToUrl() );
			}

			// The page is written only when SaveHtmlFile is on, but its picture is written either
			// way.
			if ( mSaveHtmlFile )
			{
				XmlDocumentWrapper.SaveAsXhtml( doc, htmlFile );
				GeneratedFiles.Add( htmlFile.ToUrl() );
			}
		}
	}
}
