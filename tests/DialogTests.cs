// Tests of the managed dialogs over native windows and of scales and image capture.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using BarTender.Managed;
using BarTender.Managed.RFID;
using Xunit;

/// <summary>
/// Each test calls a Module1 entry point the way the native host would: it passes native pointers
/// and window handles, answers the real WinForms dialog from the message loop, and then checks what
/// the dialog showed and what was written back to native memory.
/// </summary>
public unsafe class DialogTests
{
    /// <summary>
    /// Shows a dialog the way the host does (owned by a real window) and answers it from the
    /// message loop: act on the open dialog, then press the named button.
    /// </summary>
    private static bool Drive(Func<IntPtr, bool> show, string button, Action<Form> act = null)
    {
        // Holds a failure from inside the open dialog so it can be rethrown once show has
        // returned, rather than being lost inside the modal message loop.
        Exception failure = null;
        // Declared before it is assigned so that the lambda can unsubscribe itself.
        EventHandler idle = null;
        idle = (s, e) =>
        {
            // Idle fires many times, including before the dialog exists. Only a modal open form
            // counts, so the modeless host form is never picked.
            Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
            if (dialog == null)
                return;
            // Unsubscribing first makes the handler act once, so later idle ticks while the dialog
            // closes do not click again.
            Application.Idle -= idle;
            // If the action throws, the dialog is cancelled rather than left open, which would
            // leave show blocked. The exception is kept to be rethrown.
            try { act?.Invoke(dialog); }
            catch (Exception ex) { failure = ex; button = "Cancel"; }
            // Clicking the button ends the modal loop, and show then returns. The tests expect
            // true after OK and false after Cancel.
            Input<Button>(dialog, button).PerformClick();
        };
        // A visible host form supplies a real owner handle, as the host's own window would.
        using (var host = new Form { Text = "Host" })
        {
            host.Show();
            // The handler is subscribed before show, because show blocks in the modal loop until
            // the dialog is answered.
            Application.Idle += idle;
            bool result;
            // The finally also removes the handler when show returns without opening anything, as
            // with a null parent. This keeps a stale handler from answering a later test's dialog.
            try { result = show(host.Handle); }
            finally { Application.Idle -= idle; }
            if (failure != null)
                throw failure;
            return result;
        }
    }

    /// <summary>
    /// Find searches nested child controls and takes the first match. A missing name throws on the
    /// [0] index, and a control of another type fails the cast.
    /// </summary>
    private static T Input<T>(Form dialog, string name) where T : Control => (T)dialog.Controls.Find(name, true)[0];

    /// <summary>
    /// Each call allocates a fresh block with the module's own allocator and fills it with the same
    /// values, so *Sample() serves as an untouched baseline for comparisons.
    /// </summary>
    private static DuplicateObjectsData* Sample()
    {
        var data = (DuplicateObjectsData*)Module1.@new((ulong)sizeof(DuplicateObjectsData));
        *data = new DuplicateObjectsData { Mode = 1, Copies = 3, Columns = 2, Rows = 4, HorizontalOffset = 0.5, VerticalOffset = 1.25, BothSides = true, CloneDataSourceValues = false };
        return data;
    }

    [Fact]
    public void DuplicateObjectsDialogShowsTheDataAndWritesItBackOnOk()
    {
        DuplicateObjectsData* data = Sample();
        // Units "2" makes the dialog open in millimeters. The setting is cleared right after the
        // dialog, so later tests see no units setting.
        HostSettings.Set("Units", "2");
        Form owner = null;
        decimal shownCopies = 0;
        object shownUnits = null;
        // The action reads the initial values before editing, so the asserts can tell what was
        // shown apart from what OK wrote back.
        bool ok = Drive(h => Module1.ShowDuplicateObjectsDialog((HWND__*)h, data, true, false, false), "OK", d =>
        {
            owner = d.Owner;
            shownCopies = Input<NumericUpDown>(d, "Copies").Value;
            shownUnits = Input<ComboBox>(d, "Units").SelectedItem;
            Input<NumericUpDown>(d, "Copies").Value = 9;
            // Checking DuplicateToOneSideOnly comes back as BothSides false: the box is the
            // inverse of the field.
            Input<CheckBox>(d, "DuplicateToOneSideOnly").Checked = true;
            Input<CheckBox>(d, "CloneDataSourceValues").Checked = true;
        });
        HostSettings.Set("Units", null);

        Assert.True(ok);
        // The dialog's owner is the host form whose handle was passed in, so the HWND was used as
        // the real owner.
        Assert.Equal("Host", owner.Text);
        Assert.Equal(3m, shownCopies);
        Assert.Equal(Units.Millimeters, shownUnits);
        Assert.Equal(9, data->Copies);
        Assert.False(data->BothSides);
        Assert.True(data->CloneDataSourceValues);
        // The offsets were not edited, yet OK must leave them exactly as they were, for example
        // VerticalOffset 1.25.
        Assert.Equal(1.25, data->VerticalOffset);
    }

    [Fact]
    public void DuplicateObjectsDialog_CancelAndNullParentLeaveTheData_UnknownUnitsKeepTheFormsUnits()
    {
        DuplicateObjectsData* data = Sample();
        // "7" is not a units value the dialog knows, so the combo keeps its own default, Inches.
        HostSettings.Set("Units", "7");
        object shownUnits = null;
        int places = 0;
        bool ok = Drive(h => Module1.ShowDuplicateObjectsDialog((HWND__*)h, data, false, false, true), "Cancel", d =>
        {
            shownUnits = Input<ComboBox>(d, "Units").SelectedItem;
            // The offset box shows two decimal places in this case.
            places = Input<NumericUpDown>(d, "HorizontalOffset").DecimalPlaces;
            Input<NumericUpDown>(d, "Copies").Value = 9;
        });
        HostSettings.Set("Units", null);

        Assert.False(ok);
        Assert.Equal(Units.Inches, shownUnits);
        Assert.Equal(2, places);
        // Cancel discards the edit of Copies to 9. Assert.Equal compares the struct field by field
        // against a fresh sample.
        Assert.Equal(*Sample(), *data);
        // A null parent shows nothing (a dialog shown anyway would be answered OK here).
        Assert.False(Drive(h => Module1.ShowDuplicateObjectsDialog(null, data, false, false, false), "OK", d => Input<NumericUpDown>(d, "Copies").Value = 9));
        Assert.Equal(*Sample(), *data);
    }

    /// <summary>
    /// Records every call the fake color drop-down receives. It is static and shared by all tests
    /// in the class.
    /// </summary>
    private static readonly List<(IntPtr Owner, uint Color)> ColorRequests = new List<(IntPtr, uint)>();
    /// <summary>
    /// Kept in a static field so the delegate stays reachable while native code holds the function
    /// pointer made from it. It answers the same color whatever it is asked.
    /// </summary>
    private static readonly DelegateShowColorDropDown ColorDropDown = (owner, color) =>
    {
        ColorRequests.Add((owner, color));
        return 0x0000FFu;
    };

    [Fact]
    public void FillOptionsPage_ShowsTheStyle_AsksTheHostsColorDropDown_CancelAnswersFalse()
    {
        // The page must be created before use and destroyed at the end of the test, and the
        // drop-down pointer is cleared there too.
        var page = (BtFillOptionsForm*)Module1.@new(8);
        Module1.CreateFillOptionsPage(page);
        Module1.ShowColorDropDownPointer = (void*)Marshal.GetFunctionPointerForDelegate(ColorDropDown);
        var style = new FillStyleData { Mode = 1 };
        // Mode 1 gives a page that is not solid and that shows "Gradient" in the Mode box.
        Module1.ApplyFillStyleData(page, &style);
        Assert.False(Module1.IsFillOptionsFormSolid(page));

        object shownMode = null;
        IntPtr dialogHandle = IntPtr.Zero;
        bool ok = Drive(h => Module1.ShowFillOptionsForm(page, (HWND__*)h), "OK", d =>
        {
            shownMode = Input<ComboBox>(d, "Mode").SelectedItem.ToString();
            dialogHandle = d.Handle;
            // Clicking Color asks the host's drop-down exactly once, with the dialog's own window
            // as owner and the style's current color, 0.
            Input<Button>(d, "Color").PerformClick();
            // Selecting index 0 makes the page solid, and OK then writes Mode 0 back into the
            // style data.
            Input<ComboBox>(d, "Mode").SelectedIndex = 0;
        });
        Assert.True(ok);
        Assert.Equal("Gradient", shownMode);
        Assert.Equal((dialogHandle, 0u), ColorRequests.Single());
        Assert.True(Module1.IsFillOptionsFormSolid(page));
        Assert.Equal(0, Module1.GetFillStyleData(page)->Mode);

        // Cancel answers false.
        Assert.False(Drive(h => Module1.ShowFillOptionsForm(page, (HWND__*)h), "Cancel"));
        Module1.DestroyFillOptionsPage(page);
        Module1.ShowColorDropDownPointer = null;
    }

    [Fact]
    public void RfidPasswordFields_NumericRangeEndsOnlyOn3564_SplashShowsTitle()
    {
        // The dialog is only built, never shown; filling it and selecting a field work on the
        // hidden form.
        using (var dialog = new RFIDPasswordEntryDialog())
        {
            // The active document offers one database field, Lot, plus two named data sources. It
            // is cleared again after the call.
            Native.WithActiveDoc("Lot", () => Module1.PopulateRfidPasswordDialog(dialog), "Serial", "Batch");
            Assert.Equal(new object[] { "Serial", "Batch" }, Input<ComboBox>(dialog, "NamedDataSource").Items.Cast<object>());
            // Picking the first database field gives its qualified name, [Orders].[Lot].
            Input<ComboBox>(dialog, "DatabaseField").SelectedIndex = 0;
            Assert.Equal("[Orders].[Lot]", dialog.SelectedStoredFieldName);
        }

        // The numeric range message ends its dialog only when the message box answers 3564.
        var range = (NumericRangeCheckingTransformDialog*)Module1.@new(8);
        // The host text for id 39001 is what the message shows after the value.
        HostStrings.Set(39001U, "Out of range");
        // With the default message-box answer the call returns 3 and the dialog is not ended. The
        // TryGetValue guard also accepts a window with no state entry yet.
        Assert.Equal(3, Module1.SendNumericRangeMessage(range, 17, 39001));
        Assert.False(Module1.s_mfcWindows.TryGetValue((IntPtr)range, out MfcWindowState state) && state.DialogEnded);
        HostMessageBox.Result = 3564;
        // With the answer 3564 the call returns 2 and marks the window's dialog as ended.
        Assert.Equal(2, Module1.SendNumericRangeMessage(range, 17, 39001));
        // Shared host state is restored before asserting, so a failing assertion cannot leak it
        // into later tests.
        HostMessageBox.Result = 1;
        HostStrings.Set(39001U, null);
        Assert.True(Module1.s_mfcWindows[(IntPtr)range].DialogEnded);
        // The host log for this window records the value and the text joined by "|".
        Assert.Equal("17|Out of range", HostCalls.Log.Last(c => c.Target == (IntPtr)range).Args);

        Module1.ShowSplashTitle(null, Native.Str("Label Designer"));
        Seagull.Framework.About.Splash splash = Seagull.Framework.About.Splash.Instance;
        Assert.True(splash.Visible);
        Assert.Equal("Label Designer", splash.Title);
        // The splash is a shared instance, so it is closed to keep it from staying visible for
        // later tests.
        splash.Close();
    }

    [Fact]
    public void ScaleSetupWritesTheChosenScaleFromTheDepots()
    {
        // Each scales line is name, tab, model. "Old" uses a model absent from the models file, so
        // only Bench and Floor are offered.
        string scales = Native.TempFile("Old\tRetired\nBench\tWS-10\nFloor\tWS-20\n"), models = Native.TempFile("WS-10\nWS-20\n");
        SetDepots(scales, models);
        // The dialog reads the current name from this native string and writes the chosen name
        // back into it on OK.
        ATL.MfcString* name = Native.Str("Bench");
        string[] offered = null;
        bool ok = Drive(h => Module1.ShowScaleSetupDialog((HWND__*)h, name), "OK", d =>
        {
            var box = Input<ComboBox>(d, "ScaleName");
            offered = box.Items.Cast<string>().ToArray();
            box.SelectedItem = "Floor";
        });
        Assert.True(ok);
        Assert.Equal(new[] { "Bench", "Floor" }, offered);
        Assert.Equal("Floor", Native.Text(name));

        ATL.MfcString* xml = Native.Str("");
        // The default XML names Bench, the first offered scale, not the scale just chosen in the
        // dialog.
        Module1.GetDefaultScaleControlXml(xml);
        Assert.Contains("<ScaleName>Bench</ScaleName>", Native.Text(xml));
        // Null locations stop later tests from reading the files that are about to be deleted.
        SetDepots(null, null);
        File.Delete(scales);
        File.Delete(models);
    }

    /// <summary>
    /// Both depot locations are set together. Native.Chars turns null into a null pointer.
    /// </summary>
    private static void SetDepots(string scales, string models)
    {
        Module1.SetScalesDepotLocation(Native.Chars(scales));
        Module1.SetScaleModelsDepotLocation(Native.Chars(models));
    }

    [Fact]
    public void ScaleRules_CancelKeepsTheName_AutoSelectKeepsOrReplaces_FaceDetectionNeedsReadableXml()
    {
        string scales = Native.TempFile("Bench\tWS-10\nFloor\tWS-10\n"), models = Native.TempFile("WS-10\n");
        SetDepots(scales, models);
        ATL.MfcString* name = Native.Str("Floor");
        // Bench is selected and then cancelled, so the name stays Floor.
        Assert.False(Drive(h => Module1.ShowScaleSetupDialog((HWND__*)h, name), "Cancel", d => Input<ComboBox>(d, "ScaleName").SelectedIndex = 0));
        Assert.Equal("Floor", Native.Text(name));

        ATL.MfcString* kept = Native.Str("<ScaleSettings><ScaleName>Floor</ScaleName></ScaleSettings>");
        // A name found in the depot leaves the XML exactly as it was and returns true.
        Assert.True(Module1.AutoSelectScale(kept));
        Assert.Equal("<ScaleSettings><ScaleName>Floor</ScaleName></ScaleSettings>", Native.Text(kept));
        ATL.MfcString* unknown = Native.Str("<ScaleSettings><ScaleName>Gone</ScaleName></ScaleSettings>");
        // An unknown name is replaced by Bench, the first depot scale, and the call still returns
        // true.
        Assert.True(Module1.AutoSelectScale(unknown));
        Assert.Contains("<ScaleName>Bench</ScaleName>", Native.Text(unknown));
        SetDepots(null, null);
        // With no depots set and empty XML, the call returns false.
        Assert.False(Module1.AutoSelectScale(Native.Str("")));
        File.Delete(scales);
        File.Delete(models);

        Assert.True(Module1.IsFaceDetectionEnabled(Native.Str("<ImageCaptureSettings><EnableFaceDetection>true</EnableFaceDetection></ImageCaptureSettings>")));
        Assert.False(Module1.IsFaceDetectionEnabled(Native.Str("")));
        // Empty or truncated XML both answer false rather than throwing.
        Assert.False(Module1.IsFaceDetectionEnabled(Native.Str("<ImageCaptureSettings><EnableFace")));
    }
}
