/*
 * Shows the unhandled error kept in Program.UnhandledException in a read-only text box, with a
 * menu to save the main window's picture as PNG or to close. SavePicture reads the bitmap straight
 * from Program.MainForm's zoomer, so it depends on that form object still being reachable.
 * save_Click asks for a file name, calls SavePicture and appends the outcome below the error text.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace SolriLia.PocketPicture
{
    /// <summary>
    /// Shown when the main window failed: tells what went wrong and lets the user save the
    /// picture the main window still holds.
    /// </summary>
    public class RecoveryForm : System.Windows.Forms.Form
    {
        private TextBox textBox = new TextBox();
        private MainMenu mainMenu = new MainMenu();

        public RecoveryForm()
        {
            Text = "PocketPicture recovery";
            textBox.Multiline = true;
            textBox.ReadOnly = true;
            textBox.ScrollBars = ScrollBars.Vertical;
            textBox.Dock = DockStyle.Fill;
            // The text is built once here; save_Click only appends to it.
            textBox.Text = "PocketPicture stopped because of an error:\r\n"
                + Program.UnhandledException + "\r\n\r\nUse Save picture to keep your picture.";
            Controls.Add(textBox);
            MenuItem save = new MenuItem("Save picture");
            save.Click += new EventHandler(save_Click);
            MenuItem close = new MenuItem("Close");
            close.Click += new EventHandler(close_Click);
            mainMenu.MenuItems.Add(save);
            mainMenu.MenuItems.Add(close);
            Menu = mainMenu;
            ClientSize = new Size(240, 268);
        }

        /// <summary>
        /// Saves the picture as PNG; false when there is no picture to save.
        /// </summary>
        public bool SavePicture(string fileName)
        {
            // Both checks come first because the main window may be gone or may hold no picture;
            // false tells the caller there was nothing to save.
            if (Program.MainForm == null || Program.MainForm.BitmapZoomer.Bitmap == null)
            {
                return false;
            }
            Program.MainForm.BitmapZoomer.Bitmap.Save(fileName, ImageFormat.Png);
            return true;
        }

        private void save_Click(object sender, EventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = "PNG picture (*.png)|*.png";
            dialog.FileName = "recovered.png";
            // Cancelling the file dialog leaves the text unchanged.
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                if (SavePicture(dialog.FileName))
                {
                    textBox.Text += "\r\n\r\nSaved to " + dialog.FileName;
                }
                else
                {
                    textBox.Text += "\r\n\r\nThere is no picture to save.";
                }
            }
        }

        private void close_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
