// Stand-in for DotNetSeleniumExtras.WaitHelpers, which NuGet does not serve here:
// only the one member that initializewhatsapp calls, written from that caller.
using System;
using OpenQA.Selenium;

namespace SeleniumExtras.WaitHelpers
{
    public static class ExpectedConditions
    {
        // The element found by locator once it is displayed; null (keep waiting) while it is absent, hidden or replaced.
        public static Func<IWebDriver, IWebElement> ElementIsVisible(By locator)
        {
            return driver =>
            {
                try
                {
                    IWebElement element = driver.FindElement(locator);
                    return element.Displayed ? element : null;
                }
                catch (StaleElementReferenceException)
                {
                    return null;
                }
            };
        }
    }
}
