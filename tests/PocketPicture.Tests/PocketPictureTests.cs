/*
 * Drives the PocketPicture main window with simulated stylus strokes and button taps, then checks
 * the pixels, zoom, undo, saved settings and recovery behaviour that result. The helpers call the
 * controls' protected On... handlers by reflection, so events reach the form without a running
 * message loop. Open deletes the saved settings first, so each test starts as on a first run.
 * Stroke, Tap, Find and Pixel are shared with SelectionAndColorTests. The two recovery tests set
 * Program's static MainForm and UnhandledException and clear them at the end.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using SolriLia.CommonLibrary;
using SolriLia.PocketPicture;
using Xunit;
using Action = SolriLia.PocketPicture.Action;

public class PocketPictureTests
{
    /// <summary>
    /// Registry path under HKEY_CURRENT_USER from which the form reads its settings, including the
    /// pen width that one test expects to persist; deleting it gives first-start defaults.
    /// </summary>
    const string SettingsKey = @"Software\PocketPicture";

    /// <summary>The main window as Program.Main builds it, shown, with the settings of a first start.</summary>
    internal static PocketPictureForm Open()
    {
        // With throwOnMissingSubKey false, this also runs when no earlier test has left settings
        // behind.
        Registry.CurrentUser.DeleteSubKeyTree(SettingsKey, false);
        PocketPictureForm form = new PocketPictureForm();
        form.Show();
        return form;
    }

    internal static void Raise(Control control, string name, EventArgs e)
    {
        // Looks up the protected On<name> method whose single parameter is exactly the runtime
        // type of e, so the control's own handling and its subscribers run as for a real event; if
        // no such method exists, GetMethod returns null and Invoke throws.
        control.GetType().GetMethod("On" + name, BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[] { e.GetType() }, null)
            .Invoke(control, new object[] { e });
    }

    internal static void Mouse(Control control, string name, int x, int y)
    {
        // The event is always a single left-button click with no wheel movement, at x and y in the
        // control's own coordinates.
        Raise(control, name, new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
    }

    /// <summary>A stylus stroke on the picture view through the given view points.</summary>
    internal static void Stroke(PocketPictureForm form, params int[] xy)
    {
        // xy holds x,y pairs: the first pair presses, each later pair moves, and the last pair is
        // also where the button is released. For example, 20, 40, 60, 40, 100, 40 presses at (20,
        // 40), moves to (60, 40) and (100, 40) and releases at (100, 40); a single pair gives a
        // press and release at one point with no move.
        Mouse(form.BitmapZoomer, "MouseDown", xy[0], xy[1]);
        for (int i = 2; i < xy.Length; i += 2)
            Mouse(form.BitmapZoomer, "MouseMove", xy[i], xy[i + 1]);
        Mouse(form.BitmapZoomer, "MouseUp", xy[xy.Length - 2], xy[xy.Length - 1]);
    }

    /// <summary>A tap on the action's button, as a person does it: press (hint), then click.</summary>
    internal static void Tap(Action action)
    {
        // The press alone shows the button's hint, as the first test checks through HintLabel; the
        // Click then runs the action.
        Mouse(action.Element, "MouseDown", 1, 1);
        Raise(action.Element, "Click", EventArgs.Empty);
    }

    internal static T Find<T>(PocketPictureForm form, string menu) where T : Action
    {
        // Returns the first action in the named menu that is a T, including any subclass of T, or
        // null when the menu holds none.
        foreach (Action action in form.FindToolMenu(menu).Actions)
            if (action is T)
                return (T)action;
        return null;
    }

    internal static Color Pixel(PocketPictureForm form, int x, int y)
    {
        return form.BitmapZoomer.Bitmap.GetPixel(x, y);
    }

    static Color PaintedWith<T>(PocketPictureForm form) where T : PaintTool
    {
        // Selects the brush, sets red and paints a horizontal stroke along y 40 from x 20 to 100,
        // then returns the pixel in its middle at (60, 40).
        Tap(Find<T>(form, "BrushType"));
        form.PaletteSelectedColor = Color.Red;
        Stroke(form, 20, 40, 60, 40, 100, 40);
        return Pixel(form, 60, 40);
    }

    [Fact]
    public void TheWindowOpensWithCanvasToolbarStatusLineAndPalette()
    {
        PocketPictureForm form = Open();
        Assert.Equal(form.ScrollBox.ClientSize.Width - 1, form.BitmapZoomer.Bitmap.Width);
        Assert.Equal(Color.White.ToArgb(), Pixel(form, 5, 5).ToArgb());
        Assert.Equal(5, form.ToolBand.Controls.Count);
        Assert.True(form.PaletteControl.Visible);

        // Only the zoom menu's owner button is pressed, with no click, so the hint appears without
        // the menu acting.
        Mouse(form.FindToolMenu("Zoom1").Owner.Element, "MouseDown", 1, 1);
        Assert.Equal("Zoom menu", form.HintLabel.Text);
        form.Close();
    }

    [Fact]
    public void EachBrushPaintsItsOwnPixels()
    {
        PocketPictureForm form = Open();
        Assert.Equal(Color.Red.ToArgb(), PaintedWith<BrushTool>(form).ToArgb());
        form.Close();

        form = Open();
        // Semi-transparent red over white gives (255, 128, 128): green and blue drop halfway from
        // 255, so one pass lays about half the colour.
        Assert.Equal(Color.FromArgb(255, 128, 128).ToArgb(), PaintedWith<SemiTransparentBrushTool>(form).ToArgb());
        form.Close();

        // the cloud brush is strongest on the stroke's line and fades at its edge
        form = Open();
        form.PenWidth = 12;
        // With a 12-pixel pen, (60, 45) lies five pixels below the stroke line; its green must lie
        // between the centre's green and white's 255.
        Color centre = PaintedWith<AirBrushTool>(form);
        Color edge = Pixel(form, 60, 45);
        Assert.True(centre.G < edge.G && edge.G < 255, centre + " " + edge);
        form.Close();

        // the air brush sprays some of the pixels under the pen
        form = Open();
        form.PenWidth = 12;
        PaintedWith<RealAirBrushTool>(form);
        int red = 0;
        for (int x = 20; x < 100; x++)
            for (int y = 35; y <= 45; y++)
                if (Pixel(form, x, y).ToArgb() == Color.Red.ToArgb())
                    red++;
        // The scanned band holds 80 x 11 = 880 pixels; at least one and at most half of them (440)
        // may be pure red, so the spray must leave gaps.
        Assert.InRange(red, 1, 80 * 11 / 2);
        form.Close();

        // smearing drags the red line into the white below it; blurring keeps red red
        form = Open();
        // A plain red line is first drawn at y 40; the motion-blur stroke then runs down x 60 from
        // y 30 to 60 with an 8-pixel pen, so (60, 44), below the line, must lose green and gain
        // more red than blue.
        PaintedWith<BrushTool>(form);
        form.PenWidth = 8;
        Tap(Find<MotionBlurBrushTool>(form, "BrushType"));
        Stroke(form, 60, 30, 60, 60);
        Color smeared = Pixel(form, 60, 44);
        Assert.True(smeared.G < 255 && smeared.R > smeared.B, smeared.ToString());
        Tap(Find<BlurBrushTool>(form, "BrushType"));
        // The blur stroke crosses the red line at x 80, so the pixel at y 42 must take on red
        // without turning blue.
        Stroke(form, 80, 20, 80, 60);
        Color blurred = Pixel(form, 80, 42);
        Assert.True(blurred.R > blurred.B && blurred.G < 255, blurred.ToString());
        form.Close();
    }

    [Fact]
    public void AChosenPenWidthPaintsThatWideAndIsPushedAtTheNextStart()
    {
        PocketPictureForm form = Open();
        PenWidthAction eight = null;
        foreach (Action action in form.FindToolMenu("BrushSize").Actions)
            if (action.Name == "8 p")
                eight = (PenWidthAction)action;
        // Only the button whose Name is "8 p" is tapped, and it must stay pushed after the tap.
        Tap(eight);
        Assert.True(eight.Element.Pushed);
        form.PaletteSelectedColor = Color.Black;
        Stroke(form, 20, 50, 100, 50);
        int painted = 0;
        for (int y = 40; y < 60; y++)
            if (Pixel(form, 60, y).ToArgb() == Color.Black.ToArgb())
                painted++;
        // An 8-pixel pen painting along y 50 must cover 7 to 9 black rows in column 60, which
        // allows one pixel of rounding either way.
        Assert.InRange(painted, 7, 9);
        form.Close();

        // The new form is built without clearing the settings, so it must restore width 8, push
        // that button and leave exactly one size button pushed.
        PocketPictureForm next = new PocketPictureForm();
        Assert.Equal(8, next.PenWidth);
        Assert.Equal("8 p", next.SelectedPen.Name);
        Assert.True(next.SelectedPen.Element.Pushed);
        int pushed = 0;
        foreach (Action action in next.FindToolMenu("BrushSize").Actions)
            if (action.Element.Pushed)
                pushed++;
        Assert.Equal(1, pushed);
        next.Dispose();
        // Cleared here because no further Open call does it for the next test.
        Registry.CurrentUser.DeleteSubKeyTree(SettingsKey, false);
    }

    [Fact]
    public void ZoomFitInOutLevelsScrollBarsAndGrid()
    {
        PocketPictureForm form = Open();
        BitmapZoomer zoomer = form.BitmapZoomer;
        // The first SetZoomAction in the menu is tapped so that the zoom-in starts from a set
        // level; one tap of the zoom-in tool at view (250, 200) must then give 150 percent.
        Tap(Find<SetZoomAction>(form, "Zoom1"));
        Tap(Find<ZoomInTool>(form, "Zoom1"));
        Mouse(zoomer, "MouseDown", 250, 200);
        Mouse(zoomer, "MouseUp", 250, 200);
        Assert.Equal(150, zoomer.ZoomFactor);
        // the tapped pixel is now in the middle of the view
        Assert.InRange((zoomer.Width / 2 + zoomer.XScroll) * 100 / zoomer.ZoomFactor, 240, 260);
        Assert.InRange((zoomer.Height / 2 + zoomer.YScroll) * 100 / zoomer.ZoomFactor, 190, 210);

        Tap(Find<ZoomOutAction>(form, "Zoom1"));
        Assert.Equal(100, zoomer.ZoomFactor);
        // Zoom out acts once and returns the form to its default mode instead of leaving the
        // zoom-in tool current.
        Assert.Same(form.DefaultMode, form.Mode);

        SetZoomAction x6 = null;
        foreach (Action action in form.FindToolMenu("Zoom1").Actions)
            if (action.Name == "x6")
                x6 = (SetZoomAction)action;
        // At 600 percent the picture outgrows the box and the horizontal bar shows; setting its
        // Value to 60 must scroll the zoomer by the same 60 view pixels.
        Tap(x6);
        Assert.Equal(600, zoomer.ZoomFactor);
        ScrollBar horizontal = null;
        foreach (Control control in form.ScrollBox.Controls)
            if (control is HScrollBar)
                horizontal = (ScrollBar)control;
        Assert.True(horizontal.Visible);
        horizontal.Value = 60;
        Assert.Equal(60, zoomer.XScroll);

        // a black pixel fills its 6x6 cell, bordered by the grid
        zoomer.Bitmap.SetPixel(12, zoomer.YScroll / 6 + 2, Color.Black);
        // Picture column 12 starts at view x 12 * 6 - 60 = 12, so adding 3 samples its cell's
        // centre at 15. The row two below the first visible one is used so that the cell lies
        // inside the view, and top is that row's view y.
        Bitmap screen = new Bitmap(zoomer.Width, zoomer.Height);
        Graphics gr = Graphics.FromImage(screen);
        // DoPaint is invoked into an off-screen bitmap, so the check does not depend on the window
        // having painted.
        typeof(BitmapZoomer).GetMethod("DoPaint", BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(zoomer, new object[] { gr, zoomer.ClientRectangle });
        gr.Dispose();
        int top = (zoomer.YScroll / 6 + 2) * 6 - zoomer.YScroll;
        Assert.Equal(Color.Black.ToArgb(), screen.GetPixel(12 * 6 - 60 + 3, top + 3).ToArgb());
        // top + 6 is the first row past the 6-pixel cell, where the grid must draw gray.
        Assert.Equal(Color.Gray.ToArgb(), screen.GetPixel(12 * 6 - 60 + 3, top + 6).ToArgb());

        Tap(Find<ZoomToFitAction>(form, "Zoom1"));
        // Fit must bring the zoom to 100 or below and the scaled width under the box's width,
        // which also hides the scroll bar again.
        Assert.True(zoomer.ZoomFactor <= 100 && zoomer.Bitmap.Width * zoomer.ZoomFactor / 100 < form.ScrollBox.Width);
        Assert.False(horizontal.Visible);
        form.Close();
    }

    [Fact]
    public void UndoAndRedoStrokesAndUndoCancelsAPendingSelection()
    {
        PocketPictureForm form = Open();
        // The Undo menu's owner button performs the undo itself; redo is an action inside that
        // menu.
        Action undo = form.FindToolMenu("Undo").Owner;
        form.PaletteSelectedColor = Color.Blue;
        Stroke(form, 10, 10, 50, 10);
        Stroke(form, 10, 30, 50, 30);
        // One undo must remove only the second stroke and leave the first one blue.
        Tap(undo);
        Assert.Equal(Color.Blue.ToArgb(), Pixel(form, 30, 10).ToArgb());
        Assert.Equal(Color.White.ToArgb(), Pixel(form, 30, 30).ToArgb());
        Assert.True(form.ShowRedo);
        Assert.True(form.FindToolMenu("Undo").Panel.Visible);
        Tap(Find<RedoAction>(form, "Undo"));
        Assert.Equal(Color.Blue.ToArgb(), Pixel(form, 30, 30).ToArgb());
        Assert.False(form.ShowRedo);

        // a new stroke after undo drops what could be redone
        Tap(undo);
        Stroke(form, 10, 50, 50, 50);
        Assert.False(form.ShowRedo);
        Assert.Equal(Color.White.ToArgb(), Pixel(form, 30, 30).ToArgb());

        // A selection that is drawn but not yet applied is dropped by the next undo without taking
        // back any stroke, so the line at y 50 stays blue.
        Tap(form.SelectionTool);
        Stroke(form, 5, 5, 40, 40);
        Assert.Equal(SelectionTool.StateType.MoveSelection, form.SelectionTool.State);
        Tap(undo);
        Assert.Equal(SelectionTool.StateType.NoSelection, form.SelectionTool.State);
        Assert.Equal(Color.Blue.ToArgb(), Pixel(form, 30, 50).ToArgb());
        form.Close();
    }

    [Fact]
    public void AboutShowsNameVersionAndCopyrightAndCopiesIt()
    {
        AboutDialog about = new AboutDialog();
        Assert.StartsWith("PocketPicture 1.0.0.0", about.TextBox.Text);
        Assert.Contains("Copyright", about.TextBox.Text);
        // menuItem2_Click is invoked directly as the copy command, after which the clipboard must
        // hold the text exactly.
        typeof(AboutDialog).GetMethod("menuItem2_Click", BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(about, new object[] { null, EventArgs.Empty });
        Assert.Equal(about.TextBox.Text, Clipboard.GetText());
        about.Dispose();
    }

    [Fact]
    public void TheRecoveryWindowShowsTheErrorAndSavesThePicture()
    {
        // RecoveryForm reads Program.UnhandledException for its message and Program.MainForm for
        // the picture, so both are set before it is built.
        Program.MainForm = Open();
        Program.MainForm.PaletteSelectedColor = Color.Green;
        Stroke(Program.MainForm, 10, 10, 40, 10);
        Program.UnhandledException = new InvalidOperationException("broken tool");
        RecoveryForm recovery = new RecoveryForm();
        Assert.Contains("broken tool", recovery.Controls[0].Text);
        string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
        // SavePicture reports success, and the written PNG must still show the green stroke at
        // (25, 10).
        Assert.True(recovery.SavePicture(file));
        using (Bitmap saved = new Bitmap(file))
            Assert.Equal(Color.Green.ToArgb(), saved.GetPixel(25, 10).ToArgb());
        File.Delete(file);
        // Reset so that no later test finds this window as the main form.
        Program.MainForm.Close();
        Program.MainForm = null;
        recovery.Dispose();
    }

    [Fact]
    public void AnExceptionEscapingTheMainWindowOpensTheRecoveryWindow()
    {
        Registry.CurrentUser.DeleteSubKeyTree(SettingsKey, false);
        Program.MainForm = null;
        // Program.Main runs on its own thread with its own message loop, and the test only
        // observes it from outside.
        System.Threading.Thread main = new System.Threading.Thread(delegate()
        {
            typeof(Program).GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
        });
        main.Start();
        RecoveryForm recovery = null;
        bool thrown = false;
        // Polls every 50 ms, up to 400 times (20 seconds): first for the main form to get a
        // handle, then for a RecoveryForm to appear among the open forms.
        for (int i = 0; i < 400 && recovery == null; i++)
        {
            System.Threading.Thread.Sleep(50);
            PocketPictureForm form = Program.MainForm;
            if (form != null && form.IsHandleCreated && !thrown)
            {
                // the zoom-in tool, tapped on the picture until its zoom overflows in the canvas's
                // mouse handler; the taps are button messages that the window's own loop dispatches
                thrown = true;
                // BeginInvoke runs the taps on Main's thread, which owns the window; thrown
                // ensures this is queued only once.
                form.BeginInvoke(new MethodInvoker(delegate
                {
                    Tap(Find<ZoomInTool>(form, "Zoom1"));
                    // The WinForms assembly's internal Msg enum and XplatUI.PostMessage are
                    // reached by reflection so that raw messages can be posted to the canvas
                    // handle.
                    Type message = typeof(Control).Assembly.GetType("System.Windows.Forms.Msg");
                    MethodInfo post = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI").GetMethod("PostMessage",
                        BindingFlags.Static | BindingFlags.NonPublic, null, new Type[] { typeof(IntPtr), message, typeof(IntPtr), typeof(IntPtr) }, null);
                    // Each of the 60 rounds posts a press and a release; the last argument packs y
                    // in the high 16 bits and x in the low 16, so every tap lands at (40, 40).
                    for (int tap = 0; tap < 60; tap++)
                        foreach (int button in new int[] { 0x201, 0x202 })
                            post.Invoke(null, new object[] { form.BitmapZoomer.Handle, Enum.ToObject(message, button), (IntPtr)1, (IntPtr)(40 << 16 | 40) });
                }));
            }
            foreach (Form open in Application.OpenForms)
                if (open is RecoveryForm)
                    recovery = (RecoveryForm)open;
        }
        Assert.NotNull(recovery);
        // The captured exception must be the overflow, the main window hidden, and the recovery
        // text must name the zoom-in tool's MouseDown handler.
        Assert.IsType<OverflowException>(Program.UnhandledException);
        Assert.False(Program.MainForm.Visible);
        Assert.Contains("ZoomInTool.MouseDown", recovery.Controls[0].Text);
        // Closing the recovery window on its own thread lets Main return, and Join waits up to 10
        // seconds for that.
        recovery.BeginInvoke(new MethodInvoker(recovery.Close));
        Assert.True(main.Join(10000));
        Program.MainForm = null;
        Program.UnhandledException = null;
    }

    [Fact]
    public void ColorBgraKeepsGdiChannelOrderAndBlendsByPercent()
    {
        Bitmap bitmap = new Bitmap(1, 1, ColorBgra.PixelFormat);
        bitmap.SetPixel(0, 0, Color.FromArgb(40, 10, 20, 30));
        System.Drawing.Imaging.BitmapData data = bitmap.LockBits(new Rectangle(0, 0, 1, 1), System.Drawing.Imaging.ImageLockMode.ReadOnly, ColorBgra.PixelFormat);
        // The 32-bit pixel is read straight from memory into a ColorBgra, so its field order must
        // match GDI's byte layout.
        ColorBgra pixel = (ColorBgra)System.Runtime.InteropServices.Marshal.PtrToStructure(data.Scan0, typeof(ColorBgra));
        bitmap.UnlockBits(data);
        // ARGB (40, 10, 20, 30) is stored as blue, green, red, alpha, which gives B 30, G 20, R
        // 10, A 40.
        Assert.Equal(new byte[] { 30, 20, 10, 40 }, new byte[] { pixel.B, pixel.G, pixel.R, pixel.A });

        ColorBgra from = ColorBgra.FromRgb(0, 100, 200);
        ColorBgra to = ColorBgra.FromRgba(100, 100, 0, 55);
        // At 25 percent each channel moves a quarter of the way: R goes from 0 to 25, B from 200
        // to 150 and A from 255 to 205, while G stays at 100.
        ColorBgra quarter = ColorBgra.LerpIntPercent(from, to, 25);
        Assert.Equal(new byte[] { 25, 100, 150, 205 }, new byte[] { quarter.R, quarter.G, quarter.B, quarter.A });
        // At 100 percent the result must equal the target exactly, with no rounding left over.
        Assert.Equal(to, ColorBgra.LerpIntPercent(from, to, 100));
    }

    [Fact]
    public void BrushCoverageStartsAfreshForEachStrokeAndAfterAnUndoOfAnotherSize()
    {
        PocketPictureForm form = Open();
        PaintedWith<SemiTransparentBrushTool>(form);
        Stroke(form, 20, 40, 60, 40, 100, 40);
        // A second identical stroke halves the remaining green and blue again, from 128 to 64, so
        // coverage must start afresh for each stroke instead of capping at the first stroke's
        // level.
        Assert.Equal(Color.FromArgb(255, 64, 64).ToArgb(), Pixel(form, 60, 40).ToArgb());

        // a smaller picture, then undo back to the full size while the brush is current
        Size full = form.BitmapZoomer.Bitmap.Size;
        // The picture is shrunk to 30x30, recorded with PushToUndo and painted on; two undos then
        // go back to the full-size picture, and LastModifications must follow that size.
        form.BitmapZoomer.Bitmap = new Bitmap(form.BitmapZoomer.Bitmap, 30, 30);
        form.PushToUndo();
        Stroke(form, 5, 5, 20, 5);
        Tap(form.FindToolMenu("Undo").Owner);
        Tap(form.FindToolMenu("Undo").Owner);
        Assert.Equal(full, form.BitmapZoomer.Bitmap.Size);
        Assert.Equal(full, form.LastModifications.Size);
        // The stroke around (225, 225) lies far outside the 30x30 area, so it paints only if the
        // brush's state matches the full size again.
        Stroke(form, 200, 200, 250, 250);
        Assert.NotEqual(Color.White.ToArgb(), Pixel(form, 225, 225).ToArgb());
        form.Close();
    }

    [Fact]
    public void ATemporaryToolNeverBecomesTheDefaultMode()
    {
        PocketPictureForm form = Open();
        PaintTool blur = Find<BlurBrushTool>(form, "BrushType");
        Tap(blur);
        Tap(Find<ZoomInTool>(form, "Zoom1"));
        // Zoom-in becomes the current mode, but the blur brush stays the default mode.
        Assert.IsType<ZoomInTool>(form.Mode);
        Assert.Same(blur, form.DefaultMode);
        // SetMode(null) returns to the default mode, and the pushed buttons must follow it.
        form.SetMode(null);
        Assert.Same(blur, form.Mode);
        Assert.True(blur.Element.Pushed);
        Assert.False(Find<ZoomInTool>(form, "Zoom1").Element.Pushed);
        form.Close();
    }
}
