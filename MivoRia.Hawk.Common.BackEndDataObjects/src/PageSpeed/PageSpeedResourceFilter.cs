/*
 * Defines a yes/no test over resources plus wrappers that accept everything, invert another test
 * or require two to hold, so conditions nest into trees evaluated per resource.
 */
namespace MivoRia.Hawk.Common.BackEndDataObjects.PageSpeed
{
	public abstract class PageSpeedResourceFilter
	{
		#region M E T H O D        Section

		public abstract bool IsAccepted(PageSpeedResource resource);
		#endregion
	}

	public class AllowAllResourceFilter : PageSpeedResourceFilter
	{
		#region C O N S T R U C T O R        Section

		public AllowAllResourceFilter() { }
		#endregion

		#region M E T H O D        Section

		public override bool IsAccepted(PageSpeedResource resource)
		{
			return true;
		}
		#endregion
	}

	public class NotResourceFilter : PageSpeedResourceFilter
	{
		#region C O N S T R U C T O R        Section

		public NotResourceFilter(PageSpeedResourceFilter baseFilter)
		{
			_baseFilter = baseFilter;
		}
		#endregion

		#region M E T H O D        Section

		/// <summary>
		/// Inverts the wrapped result; a null base filter fails here at evaluation, not at
		/// construction.
		/// </summary>
		public override bool IsAccepted(PageSpeedResource resource)
		{
			return !_baseFilter.IsAccepted(resource);
		}
		#endregion

		#region F I E L D        Section

		private PageSpeedResourceFilter _baseFilter;
		#endregion
	}

	public class AndResourceFilter : PageSpeedResourceFilter
	{
		#region C O N S T R U C T O R        Section

		public AndResourceFilter(PageSpeedResourceFilter filter1, PageSpeedResourceFilter filter2)
		{
			_filter1 = filter1;
			_filter2 = filter2;
		}
		#endregion

		#region M E T H O D        Section

		public override bool IsAccepted(PageSpeedResource resource)
		{
			// Short-circuits: filter2 is not called when filter1 rejects, so put the cheaper or
			// more selective test first.
			return _filter1.IsAccepted(resource) && _filter2.IsAccepted(resource);
		}
		#endregion

		#region F I E L D        Section
	
		private PageSpeedResourceFilter _filter1;
		private PageSpeedResourceFilter _filter2;
		#endregion
	}
}
