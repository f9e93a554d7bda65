// Stand-in for the maker's TELTATRO.XmlConditionsKit, which can't be had: the renderer only keeps it.

namespace TELTATRO.XmlConditionsKit
{
	public class ConditionApplyer
	{
	}
}
