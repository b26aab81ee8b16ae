/*
 * Draws an on/off switch as a Panel: an "ON" label at the left, an "OFF" label at the right, a
 * bordered track between them, and inside the track a knob panel with a fill panel behind it. The
 * parts are built once in InitLayout from the control's current size. Until then the property
 * setters only store their values. Each change of Position goes through UpdateButtonPosition,
 * which sets the knob, the fill and the label colours for that state. Clicking the knob either
 * snaps it across at once or starts a timer whose ticks, run on the first open form's UI thread,
 * slide it step by step. While that timer runs, clicks are ignored.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ToggleButton
{
    [System.ComponentModel.DisplayName("Toggle Button")]
    [System.ComponentModel.Description("A simple toggle button")]
    [System.ComponentModel.ToolboxItem(true)]
    public partial class toggleButton : Panel
    {
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a worker thread, which is why the tick handler
        /// marshals through Form.Invoke. The 1 ms interval is replaced by AnimationLength before
        /// every start.
        /// </summary>
        private System.Timers.Timer animTimer = new System.Timers.Timer(1);

        /// <summary>
        /// The track, knob, fill and labels are created in InitLayout and stay null before it runs,
        /// which the null checks in OnResize, UpdateButtonPosition and the setters rely on.
        /// </summary>
        private Panel switchPanel;
        private Panel button;
        private Panel back;
        private Label onLabel;
        private Label offLabel;

        /// <summary>
        /// On is 1 and Off is 2, so no member equals default(OnOff).
        /// </summary>
        public enum OnOff { On = 1, Off }

        Color buttonColor = Color.Red;
        Color backColor = Color.Black;
        Color highlightColor = Color.Black;
        OnOff position = OnOff.Off;
        /// <summary>
        /// Only the width survives the first layout, because InitLayout sets the height to
        /// this.Height - 6.
        /// </summary>
        Size buttonSize = new Size(20, 26);
        int animLength = 0;

        /// <summary>
        /// A simple toggle button
        /// </summary>
        public toggleButton()
            : base()
        {
            // Double buffering applies to this outer panel's own painting.
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            InitializeComponent();
            // Every layout number below assumes this 150 by 32 size: labels 30 and 35 wide, and a
            // track 150 - 30 - 35 - 5 = 80 wide.
            this.Size = new System.Drawing.Size(150, 32);
        }

        protected override void InitLayout()
        {
            // InitLayout runs again when the control moves to another parent; the parts and the
            // timer handler are made only the first time.
            if (button != null)
            {
                base.InitLayout();
                return;
            }

            Position = Position;
            animTimer.Elapsed += animTimer_Elapsed;

            // With height 32 the knob is 26 high, so it sits 2 pixels from the track's top.
            ButtonSize = new System.Drawing.Size(ButtonSize.Width, this.Height - 6);

            //Create text labels
            #region Label Creation
            onLabel = new Label();
            onLabel.Text = "ON";
            onLabel.AutoSize = false;
            onLabel.Size = new Size(30, this.Height);
            onLabel.Location = new Point(0, 0);
            onLabel.TextAlign = ContentAlignment.MiddleCenter;
            this.Controls.Add(onLabel);

            offLabel = new Label();
            offLabel.Text = "OFF";
            offLabel.AutoSize = false;
            offLabel.Size = new Size(35, this.Height);
            // With width 150 the label starts at x = 115.
            offLabel.Location = new Point(this.Width - offLabel.Width, 0);
            offLabel.TextAlign = ContentAlignment.MiddleCenter;
            this.Controls.Add(offLabel);
            #endregion

            if (Position == OnOff.Off)
                offLabel.ForeColor = HighlightColor;
            else
                onLabel.ForeColor = HighlightColor;

            #region Panel Creation
            switchPanel = new Panel();
            // The track runs from x = 30 to 110, which leaves a 5 pixel gap before the OFF label.
            switchPanel.Size = new Size(this.Width - onLabel.Width - offLabel.Width - 5, this.Height);
            switchPanel.Location = new Point(onLabel.Width, 0);
            switchPanel.BorderStyle = BorderStyle.FixedSingle;
            this.Controls.Add(switchPanel);

            button = new Panel();
            button.BackColor = buttonColor;
            button.Size = ButtonSize;
            // On an 80 pixel track with a 20 pixel knob, Off puts the knob at x = 80 - 20 - 5 = 55
            // and On puts it at x = 5.
            button.Location = new Point(Position == OnOff.Off ? switchPanel.Width - button.Width - 5 : 5, 2);
            // Only the knob gets the click handler, so clicks on the labels or the bare track do
            // nothing.
            button.MouseClick += switch_MouseClick;

            switchPanel.Controls.Add(button);

            // The fill is added after the knob, so it sits behind the knob. Off gives width 10 at
            // x = 65, hidden under the knob (55 to 75). On gives width 60 at x = 15, showing from
            // 25 to 75.
            back = new Panel();
            back.BackColor = backColor;
            back.Size = new Size(Position == OnOff.Off ? button.Width / 2 : switchPanel.Width - 10 - button.Width / 2, button.Height);
            back.Location = new Point(button.Location.X + button.Width / 2, button.Location.Y);
            switchPanel.Controls.Add(back);
            #endregion

            base.InitLayout();
        }

        /// <summary>
        /// A simple toggle button added to the given container
        /// </summary>
        /// <param name="container"></param>
        public toggleButton(System.ComponentModel.IContainer container)
        {
            // This overload sets neither the 150 by 32 size nor double buffering, so InitLayout
            // lays out whatever size the control has at that time.
            container.Add(this);
            InitializeComponent();
        }

        #region EVENTS
        /// <summary>
        /// Resize Event
        /// </summary>
        /// <param name="eventargs"></param>
        protected override void OnResize(EventArgs eventargs)
        {
            // Resizes before InitLayout are ignored. After it, only the heights of the knob and
            // fill follow the track; widths and positions stay.
            if (button == null)
                return;

            button.Size = new System.Drawing.Size(button.Width, switchPanel.Height - 6);
            back.Size = new System.Drawing.Size(back.Width, button.Height);
            base.OnResize(eventargs);
        }
        #endregion

        /// <summary>
        /// Positions the button if the start position changes
        /// </summary>
        private void UpdateButtonPosition()
        {
            if (button == null || back == null)
                return;

            // On puts the fill from the knob's centre to 5 pixels short of the track's right edge:
            // 15 + (80 - 10 - 10) = 75.
            if (Position == OnOff.On)
            {
                button.Location = new Point(5, button.Location.Y);
                back.Location = new Point(button.Location.X + button.Width / 2, back.Location.Y);
                back.Size = new Size(switchPanel.Width - 10 - button.Width / 2, back.Height);
                onLabel.ForeColor = HighlightColor;
                offLabel.ForeColor = this.ForeColor;
            }
            else
            {
                button.Location = new Point(switchPanel.Width - button.Width - 5, 2);
                back.Size = new Size(button.Width / 2, button.Height);
                back.Location = new Point(button.Location.X + button.Width / 2, button.Location.Y);
                offLabel.ForeColor = HighlightColor;
                onLabel.ForeColor = this.ForeColor;
            }
        }

        /// <summary>
        /// Checks whether there is already an animation time running. If so it will ignore the user input 
        /// if not it will make the switch.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void switch_MouseClick(object sender, MouseEventArgs e)
        {
            // Both paths need an open form, since a glide runs its ticks on OpenForms[0]. A
            // running timer means a glide is still in progress.
            if (animTimer.Enabled || Application.OpenForms.Count == 0)
                return;
            if (animLength == 0)
            {
                if (Position == OnOff.Off)
                {
                    button.Location = new Point(5, button.Location.Y);
                    back.Size = new Size(switchPanel.Width - 10 - button.Width / 2, back.Height);
                    back.Location = new Point(button.Location.X + button.Width / 2, back.Location.Y);
                    offLabel.ForeColor = HighlightColor;
                    onLabel.ForeColor = this.ForeColor;
                }
                else
                {
                    button.Location = new Point(switchPanel.Width - button.Width - 5, button.Location.Y);
                    back.Size = new Size(button.Width / 2, back.Height);
                    back.Location = new Point(button.Location.X + button.Width / 2, back.Location.Y);
                    onLabel.ForeColor = HighlightColor;
                    offLabel.ForeColor = this.ForeColor;
                }

                // The setter calls UpdateButtonPosition, which lays everything out again for the
                // new state, so the label colours end up as it sets them.
                Position = Position == OnOff.On ? OnOff.Off : OnOff.On;
                return;
            }
            
            // The interval is in milliseconds. System.Timers.Timer accepts only positive values.
            animTimer.Interval = animLength;
            animTimer.Start();
        }

        /// <summary>
        /// Glides the switch to its final position.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void animTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Integer division runs first, then division by 100 and rounding. For an 80-pixel
            // track and AnimationLength 1, that is 80 / 1 = 80, then 0.8, which rounds to 1 pixel
            // per tick. The step is at least 1 pixel, so the knob always arrives.
            int step = Math.Max(1, (int)Math.Round(switchPanel.Width / animLength / 100d, 0, MidpointRounding.AwayFromZero));
            try
            {
                // Invoke blocks the timer thread until the delegate has run on the form's UI
                // thread.
                Form baseForm = Application.OpenForms[0];
                baseForm.Invoke(new MethodInvoker(delegate()
                {
                    // A tick that was queued before the glide ended has nothing left to move.
                    if (!animTimer.Enabled)
                        return;

                    // Position still holds the starting state during a glide. Off means the knob
                    // travels left and the fill grows by the same step, so its right edge stays
                    // put.
                    if (Position == OnOff.Off)
                    {
                        if (button.Location.X > 5)
                        {
                            // The move is clamped at x = 5. With step 3 from 55, the knob goes 52,
                            // 49, and so on down to 7, then stops at 5. The fill, however, still
                            // grows by 3 on that last move; the layout applied when Position flips
                            // corrects this.
                            button.Location = new Point(button.Location.X - step > 5 ? button.Location.X - step : 5, button.Location.Y);
                            back.Size = new Size(back.Width + step, back.Height);
                            back.Location = new Point(back.Location.X - step, back.Location.Y);
                            return;
                        } 
                    }
                    if (Position == OnOff.On)
                    {
                        if (button.Location.X < switchPanel.Width - button.Width - 5)
                        {
                            button.Location = new Point(button.Location.X + step < switchPanel.Width - button.Width - 5 ? button.Location.X + step : switchPanel.Width - button.Width - 5, button.Location.Y);
                            // The fill shrinks by step until the knob reaches the end. Then it
                            // drops to half the knob width, and the next line puts it at the
                            // knob's centre.
                            back.Size = new Size(button.Location.X < switchPanel.Width - button.Width - 5 ? back.Width - step : button.Width / 2, back.Height);
                            back.Location = new Point(button.Location.X == switchPanel.Width - button.Width - 5 ? button.Location.X + button.Width / 2 : back.Location.X + step, back.Location.Y);
                            return;
                        }
                    }
                    // This runs on the tick after the knob arrives: the arrival tick returned
                    // early, and this one finds nothing left to move.
                    Position = Position == OnOff.On ? OnOff.Off : OnOff.On;
                    if (Position == OnOff.On)
                    {
                        onLabel.ForeColor = HighlightColor;
                        offLabel.ForeColor = this.ForeColor;
                    }
                    else
                    {
                        onLabel.ForeColor = this.ForeColor;
                        offLabel.ForeColor = HighlightColor;
                    }

                    // Stopping clears Enabled, so ticks already queued return at once and clicks
                    // are accepted again.
                    animTimer.Stop();
                }));
            }
            catch
            {

            }
        }

        #region PROPERTIES
        [DisplayName("DefaultPosition")]
        [Category("Switch")]
        [Description("Default value the toggle button will start with.")]
        public OnOff Position
        {
            get { return position; }
            set
            {
                position = value;
                // Once the parts exist, setting the property moves the knob at once, with no
                // animation.
                UpdateButtonPosition();
            }
        }

        [DisplayName("ButtonSize")]
        [Category("Switch")]
        [Description("Default size of the button.")]
        public Size ButtonSize
        {
            get { return buttonSize; }
            set 
            { 
                buttonSize = value;
                if(button != null)
                    button.Size = ButtonSize; 
            }
        }

        [DisplayName("SwitchFore")]
        [Category("Switch")]
        [Description("The color of the switch.")]
        public Color ButtonColour
        {
            get { return buttonColor; }
            // Before InitLayout the colour is only stored, and InitLayout then gives it to the new
            // knob.
            set { buttonColor = value; if (button != null) button.BackColor = ButtonColour; }
        }

        [DisplayName("SwitchBack")]
        [Category("Switch")]
        [Description("The background color shown when the switch is Position.")]
        public Color SwitchBack
        {
            get { return backColor; }
            set { backColor = value; if (back != null) back.BackColor = SwitchBack; }
        }

        [DisplayName("AnimationLength")]
        [Category("Switch")]
        [Description("The duration, in seconds, of the animation.\r\nDefault 0 (No Animation)")]
        public int AnimationLength
        {
            get { return animLength; }
            // 0 switches at once. Otherwise the value is both the tick interval in ms and the
            // divisor in the step. On an 80 pixel track any value of 2 or more gives a 1 pixel
            // step, so value 10 means 51 ticks 10 ms apart.
            set { animLength = value; }
        }

        [DisplayName("HighlightColor")]
        [Category("Switch")]
        [Description("The color to highlight what the switch is set to.")]
        public Color HighlightColor
        {
            get { return highlightColor; }
            // Labels pick up a new colour only at the next change of Position.
            set { highlightColor = value; }
        }
        #endregion
    }
}
