/*
 * Sets up the shared work of turning a Capture document into output files. Callers set properties
 * such as TargetFolder, Profile and ConditionApplyer, then call Compile with a file or an
 * XmlDocument. That builds a print-mode renderer, stores it and its layers, and hands control to
 * the subclass's Compile1. Subclasses record what they write in GeneratedFiles, and disposing the
 * compiler releases the renderer.
 */
#region Using directives

using System;
using System.Xml;

using TELTATRO.CoreKit;
using TELTATRO.AppKit;
using TELTATRO.XmlKit;
using TELTATRO.CssKit;
using TELTATRO.XmlConditionsKit;
using TELTATRO.MoviePlayerKit;
using TELTATRO.CaptureEditorApi;

#endregion

namespace TELTATRO.CaptureCompilerKit
{
	// <summary>
	// Abstract base class to compile Capture documents into a target format (pdf, html, ...).
	// </summary>
	public abstract class CaptureCompiler : Controller, IDisposable
	{
		/// <summary>
		/// Outputs are added by subclasses as they write files; nothing here clears the list, so it
		/// keeps growing over repeated compiles on one instance.
		/// </summary>
		UrlList mGeneratedFiles = new UrlList();

		IUrl mTargetFolder;
		string mTargetName;
		string mTitle;
		ProfileFile mProfile;
		IDrawContextRenderable mRenderer;
		LayerCollection mLayers;
		ConditionApplyer mConditionApplyer;
		VariableFormatter mVariableFormatter;
		IVariableSource mVariableSource;

		string mMedium;
		bool mIsWebFormat;

		bool mDisposed;

		string mImageExtension;

		IUrl mResolveUrl;
					

		public CaptureCompiler()
		{
			// Default picture format; HtmlCaptureCompiler uses it only when no Profile is set.
			mImageExtension = "png";
		}

		// <summary>
		// Execute the compilation into the target format.
		// </summary>
		public void Compile( )
		{
			Compile1();			
		}

		// <summary>
		// Execute the compilation into the target format, starting from the given file, and set all required properties.
		// </summary>
		public void Compile( IUrl url )
		{
			// The formatter is created only when none was assigned and a variable source exists.
			// Once created it is kept, so a later change to VariableSource does not reach it.
			if ( mVariableFormatter == null && mVariableSource != null )
			{
				mVariableFormatter = new VariableFormatter();
				mVariableFormatter.ExecContext = ExecContext;
				mVariableFormatter.VariableSource = mVariableSource;
			}
			// The output name defaults to the input file's name without its extension, but only
			// when no name was set.
			if ( TargetName == null )
			{
				TargetName = url.NameWithoutExtension;
			}
			// Context, conditions and formatter are assigned before Load, so they are already in
			// place when the renderer reads the document.
			MadCapDrawRenderer renderer = new MadCapDrawRenderer();
			renderer.ExecContext = ExecContext;
			renderer.ForPrint = true;
			renderer.ConditionApplyer = mConditionApplyer;
			renderer.VariableFormatter = mVariableFormatter;
			renderer.Load( url );

			// Replaces any earlier renderer and layers; subclasses read them through Renderer and
			// Layers.
			mRenderer = renderer;
			mLayers = renderer.Layers;

			Compile();
		}

		// <summary>
		// Execute the compilation into the target format, starting from the given XmlDocument, and set all required properties.
		// </summary>
		public void Compile(XmlDocument doc )
		{
			// Same setup as the Url overload, except that TargetName gets no default here, so it
			// must be set beforehand.
			if ( mVariableFormatter == null && mVariableSource != null )
			{
				mVariableFormatter = new VariableFormatter();
				mVariableFormatter.ExecContext = ExecContext;
				mVariableFormatter.VariableSource = mVariableSource;
			}

			MadCapDrawRenderer renderer = new MadCapDrawRenderer();
			renderer.ExecContext = ExecContext;
			renderer.ForPrint = true;
			renderer.ConditionApplyer = mConditionApplyer;
			renderer.VariableFormatter = mVariableFormatter;

			renderer.Load( doc );

			mRenderer = renderer;
			mLayers = renderer.Layers;

			Compile();
		}

		/// <summary>
		/// Subclass hook that writes the output; it relies on Renderer, Layers and TargetFolder
		/// being set.
		/// </summary>
		public abstract void Compile1();

		// <summary>
		// Returns a list of urls that will be generated when the compiler is executed.
		// </summary>
		public abstract UrlList ComputeFilesToGenerate();

		public UrlList GeneratedFiles
		{
			get { return mGeneratedFiles; }
		}

		public string Medium
		{
			get { return mMedium; }
			set { mMedium = value; }
		}

		public bool IsWebFormat
		{
			get { return mIsWebFormat; }
			set { mIsWebFormat = value; }
		}

		public ConditionApplyer ConditionApplyer
		{
			get { return mConditionApplyer; }
			set { mConditionApplyer = value; }
		}

		public VariableFormatter VariableFormatter
		{
			get { return mVariableFormatter; }
			set { mVariableFormatter = value; }
		}

		public IVariableSource VariableSource
		{
			get { return mVariableSource; }
			set { mVariableSource = value; }
		}

		public LayerCollection Layers
		{
			get { return mLayers; }
			set { mLayers = value; }
		}

		public IDrawContextRenderable Renderer
		{
			get { return mRenderer; }
			set { mRenderer = value; }
		}

		public ProfileFile Profile
		{
			get { return mProfile; }
			set { mProfile = value; }
		}		

		public string Title
		{
			get { return mTitle; }
			set { mTitle = value; }
		}
		
		public string TargetName
		{
			get { return mTargetName; }
			set { mTargetName = value; }
		}
		
		public IUrl TargetFolder
		{
			get { return mTargetFolder; }
			set { mTargetFolder = value; }
		}

		public string ImageExtension 
		{
			get { return mImageExtension; }
			set { mImageExtension = value; }
		}

		public IUrl ResolveUrl
		{
			get { return mResolveUrl; }
			set { mResolveUrl = value; }
		}

		public void Dispose()
		{
			Dispose( true );
			GC.SuppressFinalize( this );
		}

		/// <summary>
		/// The flag makes repeated Dispose calls do nothing. Cleanup runs only on the explicit
		/// path, and the flag is set on either path.
		/// </summary>
		void Dispose( bool disposing )
		{
			if ( mDisposed )
				return;

			if ( disposing )
			{
				Cleanup();
			}
			mDisposed = true;
		}

		/// <summary>
		/// The base step disposes the renderer when it is disposable and clears the reference, so
		/// Renderer reads null afterwards.
		/// </summary>
		protected virtual void Cleanup()
		{
			if ( mRenderer != null && mRenderer is IDisposable )
			{
				((IDisposable) mRenderer).Dispose();
				mRenderer = null;
			}
		}
	}
}
