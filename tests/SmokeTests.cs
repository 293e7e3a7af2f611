using System.Windows.Forms;
using TwinCAT.Scope2.Charting.ChartingBase;
using Xunit;

namespace TwinCAT.Scope2.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void ChartControlHostsGdiChart()
        {
            using (var form = new Form())
            {
                var control = new ChartControl();
                form.Controls.Add(control);
                var chart = new Chart(control, new TwinCAT.Scope2.Charting.ChartControlLib_GDI.ChartFactory());
                Assert.NotNull(chart);
            }
        }
    }
}
