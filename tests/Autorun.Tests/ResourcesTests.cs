using System.Reflection;
using Xunit;

namespace Autorun.Tests
{
    /// <summary>
    /// Reads the window's strings through the generated class of the built AutorunUI.exe, by
    /// reflection, so no WPF type is loaded.
    /// </summary>
    public class ResourcesTests
    {
        [Fact]
        public void EveryStringHasTextAndEveryDiscPromptTakesTheDiscNumber()
        {
            Assembly oAssembly = Assembly.Load("AutorunUI");
            PropertyInfo[] oProperties = oAssembly.GetType("AutorunUI.Properties.Resources").GetProperties(BindingFlags.Static | BindingFlags.NonPublic);
            int iCount = 0;
            foreach (PropertyInfo oProperty in oProperties)
            {
                if (oProperty.PropertyType != typeof(string))
                    continue;
                iCount++;
                string sText = (string)oProperty.GetValue(null);
                Assert.False(string.IsNullOrWhiteSpace(sText), oProperty.Name);
                if (oProperty.Name.EndsWith("_AUTORUN_DISC_PROMPT"))
                    Assert.Contains("7", string.Format(sText, 7));
            }
            Assert.Equal(336, iCount);
        }
    }
}
