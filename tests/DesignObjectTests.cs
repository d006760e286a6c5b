// Tests of the design objects, property pages, layer list and rich text views.
using System;
using BarTender.Managed;
using BarTender.Managed.Layers;
using Xunit;
using static Module1;

public unsafe class DesignObjectTests
{
    delegate ObjectData* Copy<T>(T* source) where T : unmanaged;
    delegate void Show<T>(T* data, ObjectDisplayProperties* properties) where T : unmanaged;

    // A created object is cloned into another host-built object whose display name is the type's
    // default until one is set.
    static void Check<T>(void* made, Copy<T> clone, Show<T> show, int defaultName) where T : unmanaged
    {
        // The clone function creates the copy from the created object.
        var copy = (T*)clone((T*)made);
        // The copy is a distinct pointer, and both objects appear as targets in the host log.
        Assert.True(made != copy && HostCalls.Log.Exists(e => e.Target == (IntPtr)made) && HostCalls.Log.Exists(e => e.Target == (IntPtr)copy));
        var properties = new ObjectDisplayProperties();
        show(copy, &properties);
        // Before any name is set, the display properties carry the type's default name id.
        Assert.Equal(defaultName, properties.DisplayNameId);
        ((ObjectData*)copy)->DisplayNameId = 7;
        show(copy, &properties);
        Assert.Equal(7, properties.DisplayNameId);
    }

    [Fact]
    public void ControlDataIsBuiltByTheHostConstructorsAndUsable()
    {
        // A list item is built by exactly one InitListItemData host call.
        Assert.Equal(1, HostCalls.Count(CreateListItemData(), "InitListItemData"));
        // Each control type is checked with its own create, clone and display functions and its
        // default name id.
        Check<RecordPickerControlData>(CreateRecordPickerControl(), CreateRecordPickerControlCopy, ApplyRecordPickerDisplayProperties, 33230);
        Check<DropdownRecordPickerControlData>(CreateDropdownRecordPickerDataObject(), CreateDropdownRecordPickerDataInstance, DropdownPickerGetDisplayProperties, 33231);
        Check<CalendarControlData>(CreateCalendarControlData(), Clone, GetDisplayProperties, 33221);
        Check<CheckboxControlData>(CreateCheckboxControlData(), Clone, GetDisplayProperties, 33211);
        Check<DatePickerControlData>(CreateDatePickerControlData(), Clone, GetDisplayProperties, 33218);
        Check<NumberControlData>(CreateNumberControlData(), CloneNumberControlData, ApplyNumberControlDisplay, 33222);
        Check<RadioButtonControlData>(CreateRadioButtonControlData(), CloneRadioButtonControlData, ApplyRadioButtonDisplay, 33212);
        Check<TimePickerControlData>(CreateTimePickerControlData(), CloneTimePickerControlData, ApplyTimePickerDisplay, 33220);
    }

    [Fact]
    public void UnderTheTrialEveryPickerReportsRestrictedFeatures()
    {
        var picker = (RecordPickerControlData*)CreateRecordPickerControl();
        var dropdown = (DropdownRecordPickerControlData*)CreateDropdownRecordPickerDataObject();
        foreach (bool locked in new[] { false, true })
        {
            ((PromptEntryControlData*)picker)->Locked = ((PromptEntryControlData*)dropdown)->Locked = locked;
            // Whatever Locked holds, the picker reports not locked and the dropdown reports it
            // cannot use its features.
            Assert.False(IsRecordPickerLocked(picker));
            Assert.False(DropdownPickerCanUseFeatures(dropdown));
            // Every edition tried, including uint.MaxValue, counts as restricted.
            foreach (uint edition in new[] { uint.MaxValue, 1u, 2u })
            {
                Assert.True(CheckRecordPickerEdition(picker, edition));
                Assert.True(DropdownPickerUsesRestrictedFeature(dropdown, edition));
            }
        }
    }

    [Fact]
    public void PagesAreBuiltByIdAndForwardToTheHost()
    {
        // Each entry is an id and a page name; CreatePropertyPage with that id must make exactly
        // one Construct…Page host call for that name.
        string[] pages = { "382 DataValues", "2282 Scale", "2301 ImageCapture", "2358 DataEntry", "2367 RecordPicker", "2368 DataEntryColumn",
            "5814 Script", "5826 ModifyRfid", "7550 DataSourceDataType", "12312 GlobalDataField", "12320 DropdownRecordPicker", "12321 RfidSecurity" };
        foreach (string[] page in Array.ConvertAll(pages, p => p.Split(' ')))
            Assert.Equal(1, HostCalls.Count(CreatePropertyPage(uint.Parse(page[0])), "Construct" + page[1] + "Page"));
        // Id 12313 builds its page only as a wizard page.
        Assert.Equal(1, HostCalls.Count(CreateWizardPage(12313), "ConstructSelectGlobalDataFieldPage"));

        // One 64-byte block serves as every page type below, since only the host log entries for
        // its address are checked.
        var p = @new(64);
        Assert.Equal(1, ForwardScreenDataOk((ScreenDataPage*)p, true));
        Assert.Equal(0L, HandleScreenDataCommand((ScreenDataPage*)p, 0, 0));
        Assert.Equal(1, ApplyFormatOptionsPage((FormatOptionsGeneralPage*)p));
        HandleDataSourceCommand((DataSourceDataTypePage*)p, 0);
        InitDataEntryPage((DataEntryPage*)p);
        // Each forwarding call above must reach its host handler exactly once.
        foreach (string call in new[] { "ScreenDataPage_OnKillActive", "ScreenDataPage_OnWizardNext", "SPropertyPage_OnApply", "DataSourceDataTypePage_OnDataTypeChanged", "PrepareDataEntryPage" })
            Assert.Equal(1, HostCalls.Count(p, call));

        // The page holds a target corner and an edited width of 0.25.
        var corners = new CornersPage { Target = (CornerInfo*)@new(64), Edited = new CornerInfo { Width = 0.25 } };
        // Handling the message copies the edited width into the target and returns 1.
        Assert.True(HandleCornersPageMessage(&corners, 0, 0) == 1 && corners.Target->Width == 0.25);

        var engine = new DataEntryEngine { ShowsForms = true };
        bool showed = false;
        // The engine shows forms, the run succeeds and the flag comes back true.
        Assert.True(RunDataEntry(&engine, Native.Doc(""), (CWnd*)p, &showed) && showed);
        Assert.Contains(((IntPtr)(&engine), "RunDataEntry", "0"), HostCalls.Log); // the parent is not passed on
    }

    [Fact]
    public void UnknownPagesAndFailedPageAnswers()
    {
        // Id 0 gives no property page, 12313 gives no property page, and 382 gives no wizard page.
        Assert.True(CreatePropertyPage(0) == null && CreatePropertyPage(12313) == null && CreateWizardPage(382) == null);
        var page = new ModifyPropertyPage { DataInvalid = true };
        var corners = new CornersPage();
        var engine = new DataEntryEngine { Cancelled = true };
        Assert.Equal(0, ForwardScreenDataOk((ScreenDataPage*)&page, true)); // the page keeps the focus
        Assert.Equal(0L, HandleCornersPageMessage(&corners, 0, 0)); // no corners to apply to
        // A cancelled engine makes the run fail, here with a null parent and no flag to set.
        Assert.False(RunDataEntry(&engine, Native.Doc(""), (CWnd*)null, null));
    }

    // Runs test on a layer list of Front and Back (whose id it gets), then puts the old list back.
    static void WithLayers(Action<LayerListControl, Guid> test)
    {
        // The global layer list is saved so the test can replace it and put it back.
        LayerListControl saved = LayerListGlobals.gUserControl;
        var back = new LayerListItem { Id = Guid.NewGuid(), Name = "Back" };
        try
        {
            // The new list holds an unnamed front layer and the Back layer, and the test gets
            // Back's id.
            test(LayerListGlobals.gUserControl = new LayerListControl { Layers = { new LayerListItem(), back } }, back.Id);
        }
        finally
        {
            // Restored in finally, so a failing assertion still leaves the original list in place.
            LayerListGlobals.gUserControl = saved;
        }
    }

    [Fact]
    public void LayerListFollowsTheDesigner() => WithLayers((control, back) =>
    {
        var ctrl = (LayerListCtrl*)CreateLayerListCtrl();
        var data = (DesignLayerData*)@new((ulong)sizeof(DesignLayerData));
        // Setting the active layer by id and reading it back gives Back's id and name.
        SetActiveLayer(ctrl, (_GUID*)&back);
        GetActiveLayer(ctrl, data);
        Assert.Equal(back, ToManagedGuid(data->Id));
        Assert.Equal("Back", Native.Text(&data->Name));

        // Index 0 makes the front layer active.
        SetActiveLayer(ctrl, 0);
        RefreshToolbar(ctrl);
        // With the first of two layers active, the layer can move down but not up.
        Assert.True(control.CanMoveLayerDown && !control.CanMoveLayerUp && GetLayerCount(ctrl) == 2);
        // The notification returns 1 and is passed to the host once.
        Assert.True(OnLayerNotify(ctrl, 4, 0) == 1 && HostCalls.Count(ctrl, "ApplyLayerNotification") == 1);
        BeginRenameLayer(ctrl);
        // Renaming starts on the active front layer.
        Assert.Same(control.Layers[0], control.RenamingLayer);
        ScrollLayerIntoView(ctrl, 1);
        UpdateLayerHeadersShown(ctrl);
        ApplyTheme(ctrl);
        bool ran = false;
        // Work queued on the control runs only when DispatcherInvoke is called.
        control.PendingWork.Enqueue(() => ran = true);
        DispatcherInvoke(ctrl);
        // The earlier scroll, header and theme calls are all seen on the managed control.
        Assert.True(ran && control.HeadersShown && control.ThemeApplied && control.ScrolledIntoViewIndex == 1);
    });

    [Fact]
    public void LayerNotFoundAndLockedLayerChangeNothing() => WithLayers((control, back) =>
    {
        var ctrl = (LayerListCtrl*)CreateLayerListCtrl();
        var data = (DesignLayerData*)@new((ulong)sizeof(DesignLayerData));
        *(Guid*)&data->Id = back;
        GetActiveLayer(ctrl, data); // none active yet
        Assert.Equal(Guid.Empty, ToManagedGuid(data->Id));
        SetActiveLayer(ctrl, 1);
        var unknown = Guid.NewGuid();
        // An id matching no layer leaves the active index at 1.
        SetActiveLayer(ctrl, (_GUID*)&unknown);
        Assert.Equal(1, control.ActiveLayerIndex);
        // With the active layer locked, renaming does not start.
        ctrl->ActiveLayerLocked = true;
        BeginRenameLayer(ctrl);
        Assert.Null(control.RenamingLayer);
    });

    [Fact]
    public void RichTextViewUpdatesAndReadsItsNamedView()
    {
        // The string's text is the name under which the managed view is later fetched.
        var view = (RichTextDotNetView*)Native.Str("DesignObjectTests view"); // the view's name
        string[] handlers = { "Redraw", "UpdateFormat", "UpdateText", "UpdateAll" };
        // After each update level the test expects one logged call for every handler up to that
        // level and none for the rest.
        for (int level = 0; level < 4; level++)
        {
            UpdateRichTextView(view, (RichTextDotNetView.UpdateLevel)level);
            for (int i = 0; i < 4; i++)
                Assert.Equal(i <= level ? 1 : 0, HostCalls.Count(view, "RichText" + handlers[i]));
        }

        float width;
        // Before the managed view has a preferred width, the call reports none.
        Assert.False(GetPreferredWidth(view, &width));
        RichTextView managed = RichTextViewManager.GetView("DesignObjectTests view");
        managed.PreferredWidth = 120f;
        managed.ViewInfo.CorrectiveZoomLevel = 1.5f;
        managed.HasImages = true;
        // Values set on the managed view are read back through the native view pointer.
        Assert.True(GetPreferredWidth(view, &width) && width == 120f && GetCorrectiveZoomLevel(view) == 1.5f && HasImages(view));
    }
}
