// Stand-in for the maker's TELTATRO.CoreKit, which can't be had: only the members that
// CaptureCompilerKit calls, working on plain file-system paths.

#region Using directives

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

#endregion

namespace TELTATRO.CoreKit
{
	public interface IUrl
	{
		string Name { get; }
		string NameWithoutExtension { get; }
		string Extension { get; }
		string Target { get; }
		string Title { get; }
		string OpenAs { get; }
		IUrl AddFile( string name, string extension );
		IUrl AddFolder( string name );
		Url ToUrl();
		IUrl ToFolder();
		IUrl ToRelative( IUrl folder );
		string GetFileNameAndExtension();
		string ToFileSystemPath();
		string ToUIString();
		bool DoesFileExist();
	}

	// <summary>
	// A file-system path, or the text of a link.
	// </summary>
	public class Url : IUrl
	{
		string mPath;

		public Url( string path )
		{
			mPath = path;
		}

		public static Url UserApplicationDataPath
		{
			get { return new Url( Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.ApplicationData ), "TELTATRO" ) ); }
		}

		public string Name { get { return Path.GetFileName( mPath ); } }
		public string NameWithoutExtension { get { return Path.GetFileNameWithoutExtension( mPath ); } }
		public string Extension { get { return Path.GetExtension( mPath ).TrimStart( '.' ); } }
		public string Target { get; set; }
		public string Title { get; set; }
		public string OpenAs { get; set; }

		public IUrl AddFile( string name, string extension )
		{
			return new Url( Path.Combine( mPath, name + "." + extension ) );
		}

		public IUrl AddFolder( string name )
		{
			return new Url( Path.Combine( mPath, name ) );
		}

		public Url ToUrl()
		{
			return this;
		}

		public IUrl ToFolder()
		{
			return new Url( Path.GetDirectoryName( mPath ) );
		}

		// <summary>
		// The path relative to the folder, with '/' separators.
		// </summary>
		public IUrl ToRelative( IUrl folder )
		{
			Uri from = new Uri( Path.GetFullPath( folder.ToFileSystemPath() ) + Path.DirectorySeparatorChar );
			return new Url( Uri.UnescapeDataString( from.MakeRelativeUri( new Uri( Path.GetFullPath( mPath ) ) ).ToString() ) );
		}

		public string GetFileNameAndExtension() { return Name; }
		public string ToFileSystemPath() { return mPath; }
		public string ToUIString() { return mPath; }
		public bool DoesFileExist() { return File.Exists( mPath ); }
		public override string ToString() { return mPath; }
	}

	public class UrlList : List<Url>
	{
	}

	public class FileSystem
	{
		public static readonly FileSystem Shared = new FileSystem();

		// <summary>
		// The property file of a file is its path plus ".props".
		// </summary>
		public IUrl GetFilePropertyFile( IUrl file )
		{
			return new Url( file.ToFileSystemPath() + ".props" );
		}

		public UrlList CollectFiles( IUrl folder )
		{
			UrlList files = new UrlList();
			if ( Directory.Exists( folder.ToFileSystemPath() ) )
			{
				foreach ( string file in Directory.GetFiles( folder.ToFileSystemPath() ) )
				{
					files.Add( new Url( file ) );
				}
			}
			return files;
		}

		public void TryDeleteFile( IUrl file )
		{
			try
			{
				File.Delete( file.ToFileSystemPath() );
			}
			catch ( Exception )
			{
			}
		}

		public void CreateDirectory( IUrl folder )
		{
			Directory.CreateDirectory( folder.ToFileSystemPath() );
		}
	}

	public class LogEntry
	{
		public string Subsystem { get; set; }
		public int ErrorID { get; set; }
		public string Message { get; set; }
	}

	// <summary>
	// Writes each log entry as one line to Console.Error.
	// </summary>
	public class ExecContext
	{
		public void LogWarning( LogEntry entry )
		{
			Log( "warning", entry );
		}

		public void LogException( LogEntry entry )
		{
			Log( "error", entry );
		}

		void Log( string level, LogEntry entry )
		{
			Console.Error.WriteLine( "{0} {1} {2}: {3}", level, entry.ErrorID, entry.Subsystem, entry.Message );
		}
	}

	public class StringList : List<string>
	{
	}

	// <summary>
	// No string tables ship, so each lookup returns the given text.
	// </summary>
	public abstract class StringManager
	{
		public static string Get( Type type, int id, string text ) { return text; }
		public static string Get( StringList langs, Type type, int id, string text ) { return text; }
		public static string GetSL( Type type, int id, string text ) { return text; }
	}

	public static class ImageHelper
	{
		public static Size GetPixelSize( IUrl image )
		{
			using ( Image bitmap = Image.FromFile( image.ToFileSystemPath() ) )
			{
				return bitmap.Size;
			}
		}
	}
}
