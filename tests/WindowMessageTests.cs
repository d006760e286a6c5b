// Tests of the registered window messages and the small UI forwards.
using System;
using System.Collections.Generic;
using System.Threading;
using Xunit;
using FrameworkHelp = Seagull.Framework.Utility.HelpUtility;
using static Module1;

public unsafe class WindowMessageTests
{
    /// <summary>
    /// A pointer type cannot be a generic argument, so Action&lt;char*&gt; is not allowed and this
    /// delegate takes the char* name instead.
    /// </summary>
    delegate void Name(char* name);

    // Register/Init function, the setter of the name the host's part gives, the id it stores.
    static readonly (Action Register, Name Name, Func<uint> Id)[] Messages =
    {
        (RegisterFirstWindowMessage, p => FirstWindowMessageName = p, () => FirstWindowMessage),
        (RegisterSecondWindowMessage, p => SecondWindowMessageName = p, () => SecondWindowMessage),
        (RegisterThirdWindowMessage, p => ThirdWindowMessageName = p, () => ThirdWindowMessage),
        (RegisterSymbolButtonMessage, p => SymbolButtonMessageName = p, () => SymbolButtonMessage),
        (RegisterSymbolFormMessage, p => SymbolFormMessageName = p, () => SymbolFormMessage),
        (InitScriptBridgeMessage, p => ScriptBridgeMessageName = p, () => ScriptBridgeMessageId),
        (InitLocationSetupMessage, p => LocationSetupMessageName = p, () => LocationSetupMessageId),
        (InitLayerMessage, p => LayerMessageName = p, () => LayerMessageId),
        (InitDesignObjectMessage, p => DesignObjectMessageName = p, () => DesignObjectMessageId),
        (RegisterRbeMessage, p => RbeMessageName = p, () => RbeMessage),
        (RegisterRecMessage, p => RecMessageName = p, () => RecMessage),
        (RegisterDbUpgradeMessage, p => DbUpgradeMessageName = p, () => DbUpgradeMessage),
        (RegisterLocationChangedMessage, p => LocationChangedMessageName = p, () => LocationChangedMessage),
    };

    [Fact]
    public void EachMessageStoresTheIdOfItsName()
    {
        // Collects each stored id; Add returns false on a repeat, so every message must get a
        // different id.
        var ids = new HashSet<uint>();
        foreach (var message in Messages)
        {
            message.Register(); // no name set
            // Without a name, the stored id stays 0.
            Assert.Equal(0u, message.Id());
            // The name differs for each message because ids.Count grows by one each pass.
            char* name = Native.Chars("WindowMessageTests " + ids.Count);
            message.Name(name);
            message.Register();
            // RegisterWindowMessageW returns the same id for the same string, so a fresh
            // registration must equal the stored id.
            Assert.True(message.Id() == RegisterWindowMessageW(name) && ids.Add(message.Id()));
            // The name is cleared and the registration run once more, leaving the static name
            // unset afterwards.
            message.Name(null);
            message.Register();
        }
    }

    [Fact]
    public void ButtonsClickOncePerPressOrSpaceAndInitOnlyWhenCreated()
    {
        var button = (BTSymbolButton*)@new(8);
        // One left-button press forwards the mouse event once and clicks once.
        HandleSymbolButtonLButtonDown(button, 1, new CPoint());
        Assert.True(HostCalls.Count(button, "ForwardBitmapButtonMouse") == 1 && HostCalls.Count(button, "PerformClick") == 1);
        // Key codes 13 (Enter) and 32 (Space) are both sent, yet the click count rises by only
        // one.
        HandleSymbolButtonKeyDown(button, 13, 1, 0);
        HandleSymbolButtonKeyDown(button, 32, 1, 0);
        Assert.Equal(2, HostCalls.Count(button, "PerformClick"));

        // The color picker is built, initialised on WM_CREATE and by its init, then destroyed.
        var picker = (ColorPickerButton*)CreateColorPickerButton();
        // With a window, WM_CREATE returns 0 and runs the init; the explicit init runs it a second
        // time, after the constructor in the log.
        Assert.Equal(0, OnColorPickerButtonCreate(picker, null));
        InitializeColorPickerButton(picker);
        Assert.Equal(new[] { "ColorPickerButton_Constructor", "ColorPickerButton_Init", "ColorPickerButton_Init" },
            HostCalls.Log.FindAll(e => e.Target == (IntPtr)picker).ConvertAll(e => e.Name));
        // Destroying the picker also removes it from s_mfcWindows.
        DestroyColorPickerButton(picker);
        Assert.False(s_mfcWindows.ContainsKey((IntPtr)picker));

        // WM_CREATE: -1 from the default handler (no window) cancels creation before the init.
        int inits = HostCalls.Count(null, "ColorPickerButton_Init");
        // Counting null-target inits before and after shows that the cancelled creation ran no
        // init.
        Assert.Equal(-1, OnColorPickerButtonCreate(null, null));
        Assert.Equal(inits, HostCalls.Count(null, "ColorPickerButton_Init"));
    }

    [Fact]
    public void SmallUiForwardsReachTheirTargets()
    {
        var view = (DialogView*)@new(8);
        var navigator = (BTDataNavigator*)@new(8);
        // Each forward is checked once, by its host call on the view and on the navigator's
        // Navigator field.
        OnRubberBand(view, null, null);
        CreateDataNavigator(navigator);
        Assert.True(HostCalls.Count(view, "ObjectViewOnRubberBand") == 1 && HostCalls.Count(navigator->Navigator, "InitWinFormsDataNavigator") == 1);

        bool handled = false;
        // handled is passed by ref and never reset by the hook: after the second call sets it, the
        // third call returns zero yet handled stays true.
        Assert.True(WPFKeyInputHook(IntPtr.Zero, 0x100, IntPtr.Zero, IntPtr.Zero, ref handled) == IntPtr.Zero && !handled);
        Assert.True(WPFKeyInputHook(IntPtr.Zero, 135, IntPtr.Zero, IntPtr.Zero, ref handled) == (IntPtr)137 && handled);
        Assert.True(WPFKeyInputHook(IntPtr.Zero, 0x100, IntPtr.Zero, IntPtr.Zero, ref handled) == IntPtr.Zero && handled);

        string oldHelp = FrameworkHelp.HelpPath;
        // One call sets the help path in both help utilities.
        SetHelpPath(Native.Chars("help.chm"));
        Assert.True(BarTender.Managed.HelpUtility.HelpPath == "help.chm" && FrameworkHelp.HelpPath == "help.chm");
        // The assignment restores the framework path and passes the same value to the managed
        // utility.
        BarTender.Managed.HelpUtility.InitializeHelpPath(FrameworkHelp.HelpPath = oldHelp);

        var oldCulture = Thread.CurrentThread.CurrentUICulture;
        HostSettings.Set("UICulture", "fr-FR");
        // The UI culture comes from the "UICulture" setting and is applied to the current thread;
        // the setting and the thread's culture are restored afterwards.
        InitializeUiCulture();
        Assert.Equal("fr-FR", Thread.CurrentThread.CurrentUICulture.Name);
        HostSettings.Set("UICulture", null);
        Thread.CurrentThread.CurrentUICulture = oldCulture;

        var names = new List<string>();
        AddRequiredInterfaceNames(names);
        // Exactly these two names are expected, in this order, in a list that starts empty.
        Assert.Equal(new[] { "IFormat", "IApplication" }, names);
    }
}
