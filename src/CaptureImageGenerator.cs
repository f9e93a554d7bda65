/*
 * Redraws a captured image file from the overlay description in its property file and writes the
 * result over the image itself. It then deletes matching files from the per-user GeneratedImages
 * cache. RegenerateImages does this for each image in a list and stops at the first exception.
 */
#region Using directives

using System;
using System.Drawing;
using System.Xml;

using TELTATRO.CoreKit;
using TELTATRO.MoviePlayerKit;
using TELTATRO.XmlKit;

#endregion

namespace TELTATRO.CaptureCompilerKit
{
	public static class CaptureImageGenerator
	{
		public static void RegenerateImage( IUrl image, bool overrideWatermark = false )
		{
			XmlNode imageOverlayNode = null;

			IUrl propfile = FileSystem.Shared.GetFilePropertyFile( image );

			// A missing property file raises an error. A property file without an ImageOverlay
			// element makes the method return without touching the image or the cache.
			if ( !propfile.DoesFileExist() )
			{
				throw new Exception( String.Format( LocalizedStrings.Get( 2, "Property file missing for {0}" ), image.ToUIString() ) );
			}
			else
			{
				try
				{
					XmlDocument doc = new XmlDocument();
					XmlDocumentWrapper.Load( doc, propfile );
					imageOverlayNode = doc.DocumentElement.LookupChild( "ImageOverlay" );
				}
				catch ( Exception e )
				{
					throw e;
				}
			}

			if ( imageOverlayNode == null )
				return;

			// The shape is built from the OriginalImage child and marked as background before
			// Init. The painter then renders it into a bitmap that is saved back over the same
			// file.
			using ( ImageShape shape = new ImageShape( imageOverlayNode.AcquireChild( "OriginalImage" ) ) )
			{
				shape.IsBackground = true;
				shape.Init();
				using ( BitmapPainter painter = new BitmapPainter( null, image, image, shape ) )
				{
					using ( Bitmap bitmap = painter.CreateBitmap() )
					{
						try
						{
							shape.SaveBitmap( bitmap, image, null, overrideWatermark, false );
						}
						catch ( Exception e )
						{
							throw e;
						}
					}
				}
			}

			// remove the cached image data
			IUrl imageCacheFolder = Url.UserApplicationDataPath.AddFolder( "GeneratedImages" );
			// Cache entries match by name prefix and the same extension. For example, for Shot.png
			// the files Shot.png, Shot_2x.png and Shot2.png would all be deleted.
			foreach ( Url file in FileSystem.Shared.CollectFiles( imageCacheFolder ) )
			{
				if ( file.Name.StartsWith( image.NameWithoutExtension ) &&
					 file.Extension == image.Extension )
				{
					FileSystem.Shared.TryDeleteFile( file );
				}
			}
		}

		public static void RegenerateImages( UrlList images, bool overrideWatermark = false )
		{
			foreach ( IUrl image in images )
			{
				RegenerateImage( image, overrideWatermark );
			}
		}
	}
}
