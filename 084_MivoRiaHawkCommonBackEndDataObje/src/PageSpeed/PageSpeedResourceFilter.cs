/*
 * Composable yes/no tests over a PageSpeedResource: one abstract check, a filter that accepts
 * everything, a negation and a two-way conjunction, all of which can be nested.
 */
namespace MivoRia.Hawk.Common.BackEndDataObjects.PageSpeed
{
  public abstract class PageSpeedResourceFilter
  {
    public abstract bool IsAccepted(PageSpeedResource resource);
  }

  public class AllowAllResourceFilter : PageSpeedResourceFilter
  {
    public override bool IsAccepted(PageSpeedResource resource)
    {
      return true;
    }
  }

  public class NotResourceFilter : PageSpeedResourceFilter
  {
    private PageSpeedResourceFilter _baseFilter;
    public NotResourceFilter(PageSpeedResourceFilter baseFilter)
    {
      _baseFilter = baseFilter;
    }

    /// <summary>
    /// Inverts whatever the wrapped filter decides.
    /// </summary>
    public override bool IsAccepted(PageSpeedResource resource)
    {
      return !_baseFilter.IsAccepted(resource);
    }
  }

  public class AndResourceFilter : PageSpeedResourceFilter
  {
    private PageSpeedResourceFilter _filter1;
    private PageSpeedResourceFilter _filter2;
    public AndResourceFilter(PageSpeedResourceFilter filter1, PageSpeedResourceFilter filter2)
    {
      _filter1 = filter1;
      _filter2 = filter2;
    }

    /// <summary>
    /// Short-circuits: the second filter is not asked when the first rejects the resource.
    /// </summary>
    public override bool IsAccepted(PageSpeedResource resource)
    {
      return _filter1.IsAccepted(resource) && _filter2.IsAccepted(resource);
    }
  }
}
