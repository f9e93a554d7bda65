/*
 * Command-line entry that either compiles one capture image into output files in a target folder
 * and prints each generated path, or regenerates a list of images and prints the paths it was
 * given. It returns 0 on success, and 1 for bad arguments or any exception.
 */
#region Using directives

using System;

using TELTATRO.CoreKit;
using TELTATRO.CaptureCompilerKit;

#endregion

namespace TELTATRO.CaptureCompilerKit.Example
{
	// <summary>
	// Compiles a capture image into a picture and page, or regenerates edited images.
	// </summary>
	static class Program
	{
		static int Main( string[] args )
		{
			try
			{
				// Compile needs exactly the image and the target folder, plus an optional image
				// extension as a fourth argument; any other count falls through to the usage text.
				if ( args.Length >= 3 && args.Length <= 4 && args[ 0 ] == "compile" )
				{
					Url image = new Url( args[ 1 ] );
					using ( HtmlCaptureCompiler compiler = new HtmlCaptureCompiler() )
					{
						compiler.ExecContext = new ExecContext();
						// The title is the image name without its extension, e.g. Shot for
						// Shot.png.
						compiler.Title = image.NameWithoutExtension;
						compiler.ResolveUrl = image;
						compiler.TargetFolder = new Url( args[ 2 ] );
						if ( args.Length == 4 )
						{
							compiler.ImageExtension = args[ 3 ];
						}
						compiler.Compile( image );
						foreach ( Url file in compiler.GeneratedFiles )
						{
							Console.WriteLine( file );
						}
					}
					return 0;
				}
				// Regenerate needs at least one image path.
				if ( args.Length >= 2 && args[ 0 ] == "regenerate" )
				{
					UrlList images = new UrlList();
					for ( int i = 1; i < args.Length; i++ )
					{
						images.Add( new Url( args[ i ] ) );
					}
					CaptureImageGenerator.RegenerateImages( images );
					foreach ( Url image in images )
					{
						Console.WriteLine( image );
					}
					return 0;
				}
				Console.WriteLine( "Example compile <capture image> <target folder> [image extension]" );
				Console.WriteLine( "Example regenerate <image> [<image> ...]" );
				return 1;
			}
			catch ( Exception e )
			{
				// Only the message is shown, and the exit code is the same 1 as for bad usage.
				Console.Error.WriteLine( e.Message );
				return 1;
			}
		}
	}
}
