/*
 * Checks selection editing and colour choice in the PocketPicture main window, reusing the
 * PocketPictureTests helpers under the alias P. Selected builds the common starting point: a red
 * block and a lime block side by side at (10, 10), recorded with PushToUndo and then selected as
 * one 30x20 rectangle. Dialogs go through Phone.Answer, which gets the action that opens them and
 * a callback that takes a Form. Tests that enable a setting write it under HKEY_CURRENT_USER
 * before constructing the form and delete the key afterwards.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using SolriLia.CommonLibrary;
using SolriLia.PocketPicture;
using Xunit;
using Action = SolriLia.PocketPicture.Action;
using P = PocketPictureTests;

public class SelectionAndColorTests
{
    static string Answer(System.Action act, System.Action<Form> answer)
    {
        return Phone.Answer(act, answer);
    }

    /// <summary>
    /// Callback for message boxes that only need dismissing.
    /// </summary>
    static void Close(Form dialog)
    {
        dialog.Close();
    }

    /// <summary>The main window with the selection tool current and a selection of 30x20 at (10, 10).</summary>
    static PocketPictureForm Selected()
    {
        PocketPictureForm form = P.Open();
        Graphics gr = Graphics.FromImage(form.BitmapZoomer.Bitmap);
        gr.FillRectangle(Brushes.Red, 10, 10, 15, 20);
        gr.FillRectangle(Brushes.Lime, 25, 10, 15, 20);
        gr.Dispose();
        // Records the painted blocks before any selection work begins.
        form.PushToUndo();
        P.Tap(form.SelectionTool);
        P.Mouse(form.BitmapZoomer, "MouseDown", 10, 10);
        Assert.Equal("(10, 10). Select second point", form.HintLabel.Text);
        // Corners are inclusive: (10, 10) to (39, 29) spans 30x20, the width of the two 15-wide
        // blocks.
        P.Mouse(form.BitmapZoomer, "MouseMove", 39, 29);
        Assert.Equal("(10, 10), 30x20 ", form.HintLabel.Text);
        P.Mouse(form.BitmapZoomer, "MouseUp", 39, 29);
        Assert.Equal(new Rectangle(10, 10, 30, 20), form.BitmapZoomer.SelectionRect);
        return form;
    }

    static int Argb(PocketPictureForm form, int x, int y)
    {
        return P.Pixel(form, x, y).ToArgb();
    }

    [Fact]
    public void SelectTwoCornersThenAll()
    {
        PocketPictureForm form = Selected();
        Assert.Equal(SelectionTool.StateType.MoveSelection, form.SelectionTool.State);
        // Select All widens the rectangle from the 30x20 area to the whole bitmap.
        P.Tap(P.Find<SelectAllAction>(form, "Selection2"));
        Assert.Equal(new Rectangle(Point.Empty, form.BitmapZoomer.Bitmap.Size), form.BitmapZoomer.SelectionRect);
        form.Close();

        // after a move, moving the whole picture leaves the background colour behind it
        form = Selected();
        form.PaletteSelectedColor = Color.Blue;
        // This drag moves the selection by (50, 40) and leaves blue where it was; the whole
        // picture then moves 20 right, so the red at (61, 51) reaches (81, 51) and blue fills the
        // uncovered strip at (5, 5).
        P.Stroke(form, 12, 12, 62, 52);
        P.Tap(P.Find<SelectAllAction>(form, "Selection2"));
        P.Stroke(form, 5, 5, 25, 5);
        Assert.Equal(Color.Blue.ToArgb(), Argb(form, 5, 5));
        Assert.Equal(Color.Red.ToArgb(), Argb(form, 81, 51));
        form.Close();
    }

    [Fact]
    public void MoveReplicateResizeAndCropTheSelection()
    {
        PocketPictureForm form = Selected();
        form.PaletteSelectedColor = Color.Blue;
        // Dragging from (12, 12) to (62, 52) moves the selection by (50, 40) to (60, 50), and its
        // old place fills with the current blue.
        P.Stroke(form, 12, 12, 62, 52);
        Assert.Equal(new Rectangle(60, 50, 30, 20), form.BitmapZoomer.SelectionRect);
        Assert.Equal(Color.Red.ToArgb(), Argb(form, 61, 51));
        Assert.Equal(Color.Blue.ToArgb(), Argb(form, 12, 12));

        P.Tap(P.Find<CopySelectionAction>(form, "Selection1"));
        // After Copy, this drag leaves the original in place, so red shows both at (61, 51) and 50
        // pixels to the right at (111, 51).
        P.Stroke(form, 62, 52, 112, 52);
        Assert.Equal(Color.Red.ToArgb(), Argb(form, 61, 51));
        Assert.Equal(Color.Red.ToArgb(), Argb(form, 111, 51));
        // Moving that copy down 30 shows the white it had covered at (111, 51), not the current
        // blue.
        P.Stroke(form, 112, 52, 112, 82);
        Assert.Equal(Color.White.ToArgb(), Argb(form, 111, 51));

        P.Tap(P.Find<ResizeSelectionAction>(form, "Selection1"));
        // In resize mode the drag from the bottom-right pixel (139, 99) to (169, 109) grows the
        // 30x20 rectangle at (110, 80) to 60x30, and the stretched lime half reaches x 165.
        P.Stroke(form, 139, 99, 169, 109);
        Assert.Equal(new Rectangle(110, 80, 60, 30), form.BitmapZoomer.SelectionRect);
        Assert.Equal(Color.Lime.ToArgb(), Argb(form, 165, 100));

        // Crop makes the 60x30 selection the whole picture, with the red left half at (2, 2); the
        // undo must bring back a different size.
        P.Tap(P.Find<CropSelectionAction>(form, "Selection1"));
        Assert.Equal(new Size(60, 30), form.BitmapZoomer.Bitmap.Size);
        Assert.Equal(Color.Red.ToArgb(), Argb(form, 2, 2));
        P.Tap(form.FindToolMenu("Undo").Owner);
        Assert.NotEqual(new Size(60, 30), form.BitmapZoomer.Bitmap.Size);
        form.Close();
    }

    [Fact]
    public void TheCurrentColourCanBeTransparentWhenMoving()
    {
        Registry.CurrentUser.DeleteSubKeyTree(@"Software\PocketPicture", false);
        // The setting is written before construction so that the new form reads it.
        Registry.SetValue(@"HKEY_CURRENT_USER\Software\PocketPicture", "CurrentColorIsTransparentColorForSelection", 1);
        PocketPictureForm form = new PocketPictureForm();
        form.Show();
        Graphics gr = Graphics.FromImage(form.BitmapZoomer.Bitmap);
        gr.FillRectangle(Brushes.Red, 10, 10, 15, 20);
        gr.FillRectangle(Brushes.Yellow, 60, 50, 30, 20);
        gr.Dispose();
        form.PaletteSelectedColor = Color.White;
        P.Tap(form.SelectionTool);
        P.Stroke(form, 10, 10, 39, 29);
        P.Stroke(form, 12, 12, 62, 52);
        Assert.Equal(Color.Red.ToArgb(), Argb(form, 61, 51));
        // Selected at (10, 10), the 30x20 area holds red in x 10..24 and white in x 25..39; moved
        // by (50, 40), its white part covers the yellow at (85, 51), which still shows because the
        // current colour, white, is left out.
        Assert.Equal(Color.Yellow.ToArgb(), Argb(form, 85, 51));
        form.Close();
        Registry.CurrentUser.DeleteSubKeyTree(@"Software\PocketPicture", false);
    }

    [Fact]
    public void CopyToClipboardKeepsASelectionAndDropsTheWholePictureOne()
    {
        // Mono's clipboard keeps no images, so what is checked is the selection each copy takes.
        PocketPictureForm form = Selected();
        // With a selection present, copying keeps the rectangle; after SetMode(null) and a fresh
        // tap on the tool there is none, and the copy then leaves the rectangle empty and the tool
        // in NoSelection.
        P.Tap(P.Find<CopyToClipboardAction>(form, "Selection1"));
        Assert.Equal(new Rectangle(10, 10, 30, 20), form.BitmapZoomer.SelectionRect);
        form.SetMode(null);
        P.Tap(form.SelectionTool);
        P.Tap(P.Find<CopyToClipboardAction>(form, "Selection1"));
        Assert.True(form.BitmapZoomer.SelectionRect.IsEmpty);
        Assert.Equal(SelectionTool.StateType.NoSelection, form.SelectionTool.State);
        form.Close();
    }

    [Fact]
    public void RotateAndFlipTransformTheSelectionInPlace()
    {
        PocketPictureForm form = Selected();
        form.PaletteSelectedColor = Color.Blue;
        // The horizontal flip swaps the red and lime halves inside the rectangle; the vertical
        // flip keeps lime at (11, 11) because each half is a solid block.
        P.Tap(P.Find<FlipHorizontalAction>(form, "Selection2"));
        Assert.Equal(Color.Lime.ToArgb(), Argb(form, 11, 11));
        Assert.Equal(Color.Red.ToArgb(), Argb(form, 38, 11));
        P.Tap(P.Find<FlipVerticalAction>(form, "Selection2"));
        Assert.Equal(Color.Lime.ToArgb(), Argb(form, 11, 11));

        // a 30x20 selection turned left is 20x30: its right (red after the flip) comes to the top
        P.Tap(P.Find<RotateLeftAction>(form, "Selection2"));
        Assert.Equal(new Rectangle(10, 10, 20, 30), form.BitmapZoomer.SelectionRect);
        Assert.Equal(Color.Red.ToArgb(), Argb(form, 15, 12));
        Assert.Equal(Color.Lime.ToArgb(), Argb(form, 15, 37));
        // The rotated rectangle is only 20 wide, so x 30..39, such as (35, 15), is left in the
        // current blue.
        Assert.Equal(Color.Blue.ToArgb(), Argb(form, 35, 15));
        P.Tap(P.Find<RotateRightAction>(form, "Selection2"));
        Assert.Equal(new Rectangle(10, 10, 30, 20), form.BitmapZoomer.SelectionRect);
        Assert.Equal(Color.Lime.ToArgb(), Argb(form, 11, 11));

        P.Tap(form.FindToolMenu("Undo").Owner);
        P.Tap(form.FindToolMenu("Undo").Owner);
        // After the two undos the picture must again match the left-rotated state: red at (15, 12)
        // and blue at (35, 15).
        Assert.Equal(Color.Red.ToArgb(), Argb(form, 15, 12));
        Assert.Equal(Color.Blue.ToArgb(), Argb(form, 35, 15));
        form.Close();
    }

    [Fact]
    public void WithoutASelectionTheActionsAskForOne()
    {
        PocketPictureForm form = P.Open();
        P.Tap(form.SelectionTool);
        Bitmap picture = form.BitmapZoomer.Bitmap;
        foreach (Action action in new Action[] {
            P.Find<CopySelectionAction>(form, "Selection1"), P.Find<ResizeSelectionAction>(form, "Selection1"),
            P.Find<CropSelectionAction>(form, "Selection1"), P.Find<RotateLeftAction>(form, "Selection2") })
        {
            // Each action shows the same message with nothing selected, and Close dismisses it.
            Assert.Equal("At first you must select an area", Answer(delegate { P.Tap(action); }, Close));
        }
        // The bitmap must still be the same object and no selection may have started.
        Assert.Same(picture, form.BitmapZoomer.Bitmap);
        Assert.Equal(SelectionTool.StateType.NoSelection, form.SelectionTool.State);
        form.Close();
    }

    [Fact]
    public void ABrushDropsTheSelectionFrameAndItIsNotRevived()
    {
        PocketPictureForm form = Selected();
        // Tapping the brush menu's owner drops the selection frame; a later press and release at a
        // single point with the selection tool must not bring it back.
        P.Tap(form.FindToolMenu("BrushType").Owner);
        Assert.True(form.BitmapZoomer.SelectionRect.IsEmpty);
        P.Tap(form.SelectionTool);
        P.Mouse(form.BitmapZoomer, "MouseDown", 50, 50);
        P.Mouse(form.BitmapZoomer, "MouseUp", 50, 50);
        Assert.True(form.BitmapZoomer.SelectionRect.IsEmpty);
        Assert.Equal(SelectionTool.StateType.NoSelection, form.SelectionTool.State);
        form.Close();
    }

    [Fact]
    public void ThePaletteSetsTheColourAndViewPaletteHidesAndShowsIt()
    {
        PocketPictureForm form = P.Open();
        ColorElement red = null;
        foreach (ColorElement cell in form.PaletteControl.Controls)
            if (cell.Color == Color.Red)
                red = cell;
        // Clicking a palette cell sets the form's colour and marks that cell as selected.
        P.Raise(red, "Click", EventArgs.Empty);
        Assert.Equal(Color.Red, form.PaletteSelectedColor);
        Assert.True(red.Selected);

        ViewPaletteAction view = P.Find<ViewPaletteAction>(form, "AdvancedColor");
        // The View Palette button's pushed state follows the palette's visibility through both
        // toggles.
        Assert.True(view.Element.Pushed);
        P.Tap(view);
        Assert.False(form.PaletteControl.Visible);
        Assert.False(view.Element.Pushed);
        P.Tap(view);
        Assert.True(form.PaletteControl.Visible);
        form.Close();
    }

    [Fact]
    public void AsADropDownThePaletteOrTheHsvPickerOpens()
    {
        Registry.CurrentUser.DeleteSubKeyTree(@"Software\PocketPicture", false);
        Registry.SetValue(@"HKEY_CURRENT_USER\Software\PocketPicture", "PaletteControlDropDown", 1);
        PocketPictureForm form = new PocketPictureForm();
        form.Show();
        ViewPaletteAction view = P.Find<ViewPaletteAction>(form, "AdvancedColor");
        // As a drop-down the palette starts hidden, opens inside the form on a tap, and on the
        // next tap is taken out of the form altogether, with no parent.
        Assert.False(form.PaletteControl.Visible);
        P.Tap(view);
        Assert.True(form.PaletteControl.Visible);
        Assert.Same(form, form.PaletteControl.FindForm());
        P.Tap(view);
        Assert.Null(form.PaletteControl.Parent);
        form.Close();

        // Added on top of the drop-down setting, so the tap opens the HSV picker, which is found
        // as the only child of one of the form's controls.
        Registry.SetValue(@"HKEY_CURRENT_USER\Software\PocketPicture", "PaletteAsHSV", 1);
        form = new PocketPictureForm();
        form.Show();
        form.PaletteSelectedColor = Color.White;
        P.Tap(P.Find<ViewPaletteAction>(form, "AdvancedColor"));
        HSVDropDownControl picker = null;
        foreach (Control control in form.Controls)
            if (control.Controls.Count == 1 && control.Controls[0] is HSVDropDownControl)
                picker = (HSVDropDownControl)control.Controls[0];
        // With white selected, the field's value must report 255.
        Assert.Equal(255, ((HueSaturationControl)picker.Controls[0]).SelectedValue);
        // the field, the brightness strip and OK all lie inside the drop-down as it shows
        Assert.True(picker.Parent.ClientRectangle.Contains(picker.Bounds));
        foreach (Control part in picker.Controls)
            Assert.True(picker.ClientRectangle.Contains(part.Bounds), part + " " + part.Bounds + " outside " + picker.Size);

        // pure red: hue 0 and full saturation in the corner, full brightness
        HueSaturationControl field = (HueSaturationControl)picker.Controls[0];
        Application.DoEvents();
        // At (0, 0) the field gives hue 0 and full saturation, which at full brightness is pure
        // red.
        P.Mouse(field, "MouseDown", 0, 0);
        P.Mouse(field, "MouseUp", 0, 0);
        Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), picker.ColorEdit.ToArgb());

        // the brightness strip runs along its long side; its middle halves the value
        LuminanceControl brightness = (LuminanceControl)picker.Controls[1];
        // The strip's orientation must follow its longer side, and the tap one pixel past its
        // middle along that side picks about half brightness.
        Assert.Equal(brightness.Width > brightness.Height ? Orientation.Horizontal : Orientation.Vertical, brightness.Orientation);
        if (brightness.Orientation == Orientation.Vertical)
            P.Mouse(brightness, "MouseDown", 1, brightness.Height / 2 + 1);
        else
            P.Mouse(brightness, "MouseDown", brightness.Width / 2 + 1, 1);
        // OK applies the colour to the form and disposes the picker: R in 120..135 with G and B
        // both zero.
        P.Raise((Button)picker.Controls[2], "Click", EventArgs.Empty);
        Color chosen = form.PaletteSelectedColor;
        Assert.InRange(chosen.R, 120, 135);
        Assert.Equal(0, chosen.G + chosen.B);
        Assert.True(picker.IsDisposed);
        form.Close();
        Registry.CurrentUser.DeleteSubKeyTree(@"Software\PocketPicture", false);
    }

    [Fact]
    public void TheColorDialogSetsTheColourOnOkOnly()
    {
        PocketPictureForm form = P.Open();
        form.PaletteSelectedColor = Color.Black;
        ColorDialogAction dialog = P.Find<ColorDialogAction>(form, "AdvancedColor");
        // Controls 1, 3 and 5 take red, green and blue, and button 6 accepts them, giving (10, 20,
        // 30).
        Answer(delegate { P.Tap(dialog); }, delegate(Form open)
        {
            ((NumericUpDown)open.Controls[1]).Value = 10;
            ((NumericUpDown)open.Controls[3]).Value = 20;
            ((NumericUpDown)open.Controls[5]).Value = 30;
            ((Button)open.Controls[6]).PerformClick();
        });
        Assert.Equal(Color.FromArgb(10, 20, 30).ToArgb(), form.PaletteSelectedColor.ToArgb());
        // This round sets red to 200 but clicks button 7 instead of 6, so the colour must stay
        // (10, 20, 30).
        Answer(delegate { P.Tap(dialog); }, delegate(Form open)
        {
            ((NumericUpDown)open.Controls[1]).Value = 200;
            ((Button)open.Controls[7]).PerformClick();
        });
        Assert.Equal(Color.FromArgb(10, 20, 30).ToArgb(), form.PaletteSelectedColor.ToArgb());
        form.Close();
    }

    [Fact]
    public void HsvAndRgbConvertBothWays()
    {
        // (0, 128, 128) reads as hue 180, saturation 230 and value 128, and must convert back
        // exactly.
        HueSaturationControl field = new HueSaturationControl();
        field.SelectedColor = Color.FromArgb(0, 128, 128);
        Assert.Equal(180, field.SelectedHue);
        Assert.Equal(230, field.SelectedSaturation);
        Assert.Equal(128, field.SelectedValue);
        Assert.Equal(Color.FromArgb(0, 128, 128).ToArgb(), HueSaturationControl.HSVToColor(180, 230, 128).ToArgb());
        // With saturation 0 the hue of 77 has no effect, and the result is the grey (128, 128,
        // 128) of the value.
        Assert.Equal(Color.FromArgb(128, 128, 128).ToArgb(), HueSaturationControl.HSVToColor(77, 0, 128).ToArgb());
    }

    static Color Painted(Control control, int x, int y)
    {
        // Calls OnPaint into an off-screen bitmap of the control's size and returns one pixel, so
        // the drawing is checked without showing the control.
        Bitmap shot = new Bitmap(control.Width, control.Height);
        Graphics gr = Graphics.FromImage(shot);
        P.Raise(control, "Paint", new PaintEventArgs(gr, control.ClientRectangle));
        gr.Dispose();
        return shot.GetPixel(x, y);
    }

    [Fact]
    public void TheBrightnessStripDrawsAndReadsAtItsCurrentSizeAndOrientation()
    {
        // the gradient runs from the full colour in its first row to black in its last, inside a
        // 1-pixel frame
        LuminanceControl strip = new LuminanceControl();
        // At height 102 the gradient fills rows 1 to 100 inside the frame.
        strip.Size = new Size(20, 102);
        Assert.Equal(Color.White.ToArgb(), Painted(strip, 5, 1).ToArgb());
        Assert.Equal(Color.Black.ToArgb(), Painted(strip, 5, 100).ToArgb());
        // After growing to 202, black must reach row 200, so the gradient must follow the new
        // height.
        strip.Height = 202;
        Assert.Equal(Color.Black.ToArgb(), Painted(strip, 5, 200).ToArgb());

        // turned before it is drawn again, a tap at the start of the strip is full brightness
        strip.Orientation = Orientation.Horizontal;
        P.Mouse(strip, "MouseDown", 1, 1);
        P.Mouse(strip, "MouseUp", 1, 1);
        // On the horizontal strip the tap at (1, 1) is its first column, which must read as full
        // brightness, 255.
        Assert.Equal(255, strip.SelectedValue);
    }
}
