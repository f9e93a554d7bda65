// Stand-in for the maker's TELTATRO.CaptureEditorApi, which can't be had: the renderer only keeps it.

using TELTATRO.CoreKit;

namespace TELTATRO.CaptureEditorApi
{
	public interface IVariableSource
	{
	}

	public class VariableFormatter
	{
		public ExecContext ExecContext { get; set; }
		public IVariableSource VariableSource { get; set; }
	}
}
