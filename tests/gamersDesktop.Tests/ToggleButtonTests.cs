/*
 * Tests a toggle switch control by building three switches on a shown form through the UI helper,
 * then reading the control's inner knob, back panel and labels by field name. Clicking the knob of
 * the switch with zero animation length must switch it at once and move the highlight colour to
 * the On label. The other two switches glide, so the test polls until they reach On.
 */
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using ToggleButton;
using Xunit;
using static gamersDesktop.Tests.Desktop;

namespace gamersDesktop.Tests
{
    public class ToggleButtonTests
    {
        [Fact]
        public void AClickOnTheKnobSwitchesAtOnceOrGlidingAndTheHighlightMarksTheSide()
        {
            // These are declared here so the UI-thread lambda can assign them and the later steps
            // can reach them.
            toggleButton instant = null, gliding = null, slow = null;
            Form form = Ui(() =>
            {
                // As the designer writes it: the properties first, then the control on the form.
                instant = new toggleButton { Position = toggleButton.OnOff.Off, HighlightColor = Color.Blue, ButtonColour = Color.Green, SwitchBack = Color.Gray, AnimationLength = 0 };
                gliding = new toggleButton { Position = toggleButton.OnOff.Off, Location = new Point(0, 40), AnimationLength = 1 };
                slow = new toggleButton { Position = toggleButton.OnOff.Off, Location = new Point(0, 80), AnimationLength = 2 };
                Form f = new Form();
                f.Controls.Add(instant);
                f.Controls.Add(gliding);
                f.Controls.Add(slow);
                f.Show();
                return f;
            });
            Panel knob = Field<Panel>(instant, "button");
            Label on = Field<Label>(instant, "onLabel"), off = Field<Label>(instant, "offLabel");
            Ui(() =>
            {
                Assert.Equal(Color.Blue, off.ForeColor);
                Assert.Equal(Color.Green, knob.BackColor);
                Assert.Equal(Color.Gray, Field<Panel>(instant, "back").BackColor);
                Assert.Equal(new Size(20, 26), knob.Size);

                // With AnimationLength 0 the click completes synchronously, so the checks right
                // after it see On, the knob at left 5 and the Off label reset to the control's
                // ForeColor.
                Click(knob);
                Assert.Equal(toggleButton.OnOff.On, instant.Position);
                Assert.Equal(5, knob.Left);
                Assert.Equal(Color.Blue, on.ForeColor);
                Assert.Equal(instant.ForeColor, off.ForeColor);

                // The setters take effect on the inner panels straight away, even after the
                // control is shown.
                instant.ButtonColour = Color.Red;
                instant.SwitchBack = Color.White;
                instant.ButtonSize = new Size(30, 20);
                Assert.Equal(Color.Red, knob.BackColor);
                Assert.Equal(Color.White, Field<Panel>(instant, "back").BackColor);
                Assert.Equal(new Size(30, 20), knob.Size);

                Click(Field<Panel>(gliding, "button"));
                Click(Field<Panel>(slow, "button"));
                // The gliding switch is still Off right after its click, so the wait has to run
                // outside this UI call, leaving the UI thread free to process ticks.
                Assert.Equal(toggleButton.OnOff.Off, gliding.Position);
            });
            WaitFor(() => gliding.Position == toggleButton.OnOff.On && Field<Panel>(gliding, "button").Left == 5, "the knob to glide to On");
            WaitFor(() => slow.Position == toggleButton.OnOff.On, "the knob to glide to On with a step below a pixel");
            // A tick that the timer had queued before it stopped arrives after the glide.
            typeof(toggleButton).GetMethod("animTimer_Elapsed", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(gliding, new object[] { null, null });
            // The late tick must leave the knob at 5.
            Assert.Equal(5, Ui(() => Field<Panel>(gliding, "button").Left));
            Ui(() => form.Close());
        }
    }
}
