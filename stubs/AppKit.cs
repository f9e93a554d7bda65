// Stand-in for the maker's TELTATRO.AppKit, which can't be had: only the members that
// CaptureCompilerKit calls.

using TELTATRO.CoreKit;

namespace TELTATRO.AppKit
{
	public class Controller
	{
		public ExecContext ExecContext { get; set; }
	}

	public class ProfileFile
	{
		public string ExportFormat { get; set; }
	}
}
