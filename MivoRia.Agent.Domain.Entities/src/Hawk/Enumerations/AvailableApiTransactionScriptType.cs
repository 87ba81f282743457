namespace MivoRia.Agent.Domain.Entities.Hawk.Enumerations {
	/// <summary>
	/// Numbering starts at 1, so a default of 0 is not a valid script type.
	/// </summary>
	public enum AvailableApiTransactionScriptType {
		Selenium = 1,
		JavaScript = 2,
		Playwright = 3,
		Puppeteer = 4,
		JSON = 5,
		JavaScriptV2 = 6,
		// the Playwright multi-step import that 076's capabilities run as Playwright
		playwrightravemultistepimport = 8
	}
}
