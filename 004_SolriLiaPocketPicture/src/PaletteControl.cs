/*
 * Shows a grid of colour swatches that sets the main window's drawing colour, plus a small dialog
 * for typing red, green and blue values. The palette makes one ColorElement child per entry of a
 * fixed colour table and lays them out in rows of eight on every resize. A click goes to
 * PocketPictureForm.PaletteSelectedColor, whose setter calls SelectedColor back here to frame the
 * matching swatch. The dialog fills three number boxes from a colour and builds a new opaque
 * colour from them when read.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SolriLia.CommonLibrary;

namespace SolriLia.PocketPicture
{
    /// <summary>
    /// The colour palette: a grid of swatches; tapping one makes it the drawing colour.
    /// </summary>
    public class PaletteControl : Control
    {
        /// <summary>
        /// The row count is the colour count divided by this with integer division: 16 / 8 gives 2
        /// rows.
        /// </summary>
        private const int Columns = 8;
        /// <summary>
        /// Sets only the starting size; OnResize then stretches the cells to whatever size docking
        /// gives the control.
        /// </summary>
        private const int CellSize = 20;
        /// <summary>
        /// Entry i lands in column i % 8 and row i / 8, so the second line of the table is the
        /// second row.
        /// </summary>
        private static readonly Color[] colors = new Color[] {
            Color.Black, Color.Gray, Color.Maroon, Color.Olive, Color.Green, Color.Teal, Color.Navy, Color.Purple,
            Color.White, Color.Silver, Color.Red, Color.Yellow, Color.Lime, Color.Aqua, Color.Blue, Color.Fuchsia };
        private PocketPictureForm form;

        public PaletteControl(PocketPictureForm form)
        {
            this.form = form;
            // Children are added in table order, and OnResize places them by index; SelectedColor
            // casts every child to ColorElement, so nothing else may be added.
            foreach (Color color in colors)
            {
                ColorElement cell = new ColorElement(color);
                cell.Click += new EventHandler(cell_Click);
                Controls.Add(cell);
            }
            // 8 × 20 by 16 / 8 × 20, that is 160 × 40.
            Size = new Size(Columns * CellSize, colors.Length / Columns * CellSize);
        }

        /// <summary>
        /// Frames the swatch of the drawing colour.
        /// </summary>
        public Color SelectedColor
        {
            set
            {
                foreach (ColorElement cell in Controls)
                {
                    // Comparing ARGB values lets a colour from the dialog, such as FromArgb(255,
                    // 0, 0), match the named Color.Red, which Color equality would not. A colour
                    // not in the table frames no swatch.
                    cell.Selected = cell.Color.ToArgb() == value.ToArgb();
                }
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            int rows = colors.Length / Columns;
            for (int i = 0; i < Controls.Count; i++)
            {
                // Multiplying before dividing keeps the rounding from adding up: at 240 × 40, cell
                // 9 gets column 1 and row 1, so x = 1 × 240 / 8 = 30, y = 1 × 40 / 2 = 20, size 30
                // × 20.
                Controls[i].Bounds = new Rectangle(i % Columns * Width / Columns, i / Columns * Height / rows,
                    Width / Columns, Height / rows);
            }
        }

        private void cell_Click(object sender, EventArgs e)
        {
            // Going through the form stores the colour there and frames the swatch through
            // SelectedColor.
            form.PaletteSelectedColor = ((ColorElement)sender).Color;
        }
    }

    /// <summary>
    /// Dialog to enter the red, green and blue values of the drawing colour.
    /// </summary>
    public class RgbColorDialog : System.Windows.Forms.Form
    {
        private NumericUpDown[] values = new NumericUpDown[3];

        public RgbColorDialog(Color color)
        {
            string[] names = new string[] { "Red", "Green", "Blue" };
            int[] channels = new int[] { color.R, color.G, color.B };
            for (int i = 0; i < 3; i++)
            {
                Label label = new Label();
                label.Text = names[i];
                label.Bounds = new Rectangle(8, 10 + i * 30, 60, 20);
                values[i] = new NumericUpDown();
                // Maximum must be raised before Value is set, because the default maximum of 100
                // would reject a channel such as 200; with the default minimum of 0 each box stays
                // in 0 to 255.
                values[i].Maximum = 255;
                values[i].Value = channels[i];
                values[i].Bounds = new Rectangle(70, 8 + i * 30, 80, 20);
                Controls.Add(label);
                Controls.Add(values[i]);
            }
            Button ok = new Button();
            ok.Text = "OK";
            // A button's DialogResult ends ShowDialog with that result without a click handler.
            ok.DialogResult = DialogResult.OK;
            ok.Bounds = new Rectangle(8, 100, 70, 24);
            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.DialogResult = DialogResult.Cancel;
            cancel.Bounds = new Rectangle(86, 100, 70, 24);
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
            Text = "Color";
            ClientSize = new Size(170, 134);
        }

        /// <summary>
        /// The colour entered.
        /// </summary>
        public Color Color
        {
            // Alpha is always 255, so any transparency of the colour passed in is dropped.
            get { return Color.FromArgb((int)values[0].Value, (int)values[1].Value, (int)values[2].Value); }
        }
    }
}
