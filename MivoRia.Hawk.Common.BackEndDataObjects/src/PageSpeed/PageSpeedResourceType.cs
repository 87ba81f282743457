/*
 * Resource kinds; None is 0 and the rest count up implicitly, so inserting a member renumbers all
 * later ones.
 */
namespace MivoRia.Hawk.Common.BackEndDataObjects.PageSpeed
{
	public enum PageSpeedResourceType
	{
		None = 0,
		Html,
		Text,
		Css,
		Image,
		JavaScript,
		Redirect,
		Flash,
		Other,
		Unknown,
	}
}
