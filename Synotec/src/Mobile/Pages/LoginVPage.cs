/*
 * Builds the login screen as a virtual UI tree of controls. The constructor sets a three-stop
 * background gradient and then adds one root scroll layout. Each control's Name is the nameof of a
 * matching property below. Those properties find the control by that name whenever they are read,
 * so a control and its property must be renamed together. The page sets only layout, styling and
 * placeholder or button text functions.
 */
using System.Linq.Expressions;
using System.Numerics;
using System.Collections.Generic;
using Android.Graphics;
using Android.Views;
using Android.Views.Animations;
using Android.Webkit;
using Synotec.Mobile.UI;
using static Synotec.Mobile.UI.VirtualUI;
using ServiceStack;
using ServiceStack.Client;
using ServiceStack.Text;
using ServiceStack.Web;
using Content = Synotec.Mobile.UI.Content;
using Visibility = Synotec.Mobile.UI.Visibility;
using static Synotec.Mobile.Utils.AppUtils;

namespace Synotec.Mobile.Pages;

/// <summary>
/// LoginVPage inherits from VPage, which provides BgGradient, Add and Find used below.
/// </summary>
public class LoginVPage : VPage
{
    /// <summary>
    /// The gradient is assigned before the root is added, so both are in place when the constructor
    /// returns.
    /// </summary>
    public LoginVPage()
    {
        // Offsets 0.0, 0.5 and 1.0 spread the three default background colors from the start,
        // through the middle, to the end of the gradient.
        BgGradient = new List<GradientPoint> {
            new() { Color = S.Color_DefaultBg1, Offset = 0.0 },
            new() { Color = S.Color_DefaultBg2, Offset = 0.5 },
            new() { Color = S.Color_DefaultBg3, Offset = 1.0 },
        };
        
        // NewRoot is an expression-bodied property, so every read builds a fresh tree; reading it
        // once here adds a single root.
        Add(NewRoot);
    }

    /// <summary>
    /// The scroll container grows to fill the page and centers its one column. Short content
    /// therefore sits in the middle of the screen, and taller content can scroll.
    /// </summary>
    private VScrollLayout NewRoot => new() {

        Name = nameof(Scroller),
        Flex = {
            Direction = FlexDirection.Column,
            Grow = 1,
            Justify = FlexAlign.Center,
        },
        Children = {
            new VLayout {
                // The children's order in this list is their top-to-bottom order on screen. Each
                // is centered horizontally inside a 10-unit margin.
                Flex = {
                    Direction = FlexDirection.Column,
                    AlignItems = FlexAlign.Center,
                    Margin = FlexExtensions.All(10), 
                    Justify = FlexAlign.Center,
                },
                Children = {
                    new VImage {
                        // The logo's height is given as a function returning VUtils.Fx(200) rather
                        // than a fixed number. The label and the two small link buttons use
                        // S.Color_ForgotLink when it is non-null. Otherwise they fall back to a
                        // text color derived from the first background color.
                        Name = nameof(LoginLogo),
                        Path = "Assets/LoginLogo.png",
                        Flex = { Margin = FlexExtensions.Bottom(30), HeightFn = () => VUtils.Fx(200)},
                    },
                    new VLabel {
                        Name = nameof(LoginIdLabel),
                        Flex =  { Margin = FlexExtensions.LeftRight(10) },
                        TextAlign = Align.Middle,
                        FontColor = S.Color_ForgotLink ?? TextColorForBackground(S.Color_DefaultBg1),
                    },
                    new VTextBox { 
                        Name = nameof(LoginIdBox), PlaceholderFn = v => T.LoginId,
                        Flex =  { Width = 250 },
                    },
                    new VPasswordBox {
                        Name = nameof(PasswordBox),
                        PlaceholderFn = v => T.Password,
                        Flex =  { Margin = FlexExtensions.TopBottom(10), Width = 250 },
                    },
                    new VPicker {
                        Name = nameof(Contexts),
                        PlaceholderFn = v => T.Context,
                        Flex =  { Margin = FlexExtensions.All(10), Width = 220 },
                    },
                    new VPicker {
                        Name = nameof(Translations),
                        PlaceholderFn = v => T.Language,
                        Flex =  { Margin = FlexExtensions.All(10), Width = 220 },
                    },
                    new VTextBox { 
                        Name = nameof(TOTPBox),
                        InputFormat = InputFormat.PinNumber, PlaceholderFn = v => T.EnterVerificationCode,
                        Flex =  { Margin = FlexExtensions.Top(10), Width = 250 },
                    },
                    new VButton {
                        Name = nameof(LoginBtn),
                        FontColor = "#FFFFFF",
                        BgColor = S.Color_SignInBtnBg,
                        Size = Size.Large,
                        Flex =  { Margin = FlexExtensions.Top(20), MinWidth = 150 },
                    },
                    new VButton {
                        Name = nameof(UserBtn),
                        TextFn = v => T.ChangeUser,
                        FontColor = "#FFFFFF",
                        BgColor = S.Color_NewUserBtnBg,
                        Size = Size.Large,
                        Flex =  { Margin = FlexExtensions.Top(20), MinWidth = 150 },
                    },
                    new VButton {
                        Name = nameof(DemoBtn),
                        TextFn = v => T.SeeDemo,
                        FontColor = "#FFFFFF",
                        BgColor = S.Color_SignInBtnBg,
                        Size = Size.Large,
                        Flex =  { Margin = FlexExtensions.Top(20), MinWidth = 150 },
                    },
                    new VButton {
                        Name = nameof(TOTPDownloadBtn),
                        TextFn = v => T.DownloadAuthApp,
                        BgColor = null,
                        Size = Size.Small,
                        FontColor = S.Color_ForgotLink ?? TextColorForBackground(S.Color_DefaultBg1),
                        Flex =  { Margin = FlexExtensions.Top(30), MinWidth = 250 },
                    },
                    new VButton {
                        Name = nameof(ForgotPasswordBtn),
                        TextFn = v => T.ForgotPassword,
                        BgColor = null,
                        Size = Size.Small,
                        FontColor = S.Color_ForgotLink ?? TextColorForBackground(S.Color_DefaultBg1),
                        Flex =  { Margin = FlexExtensions.Top(30), MinWidth = 250 },
                    },
                }
            }
        }
    };

    /// <summary>
    /// Each accessor calls Find on every read instead of caching the control. The name it passes is
    /// the property's own nameof, which must equal the Name set in NewRoot.
    /// </summary>
    public VScrollLayout Scroller => Find<VScrollLayout>(nameof(Scroller));
    public VImage LoginLogo => Find<VImage>(nameof(LoginLogo));
    public VTextBox LoginIdBox => Find<VTextBox>(nameof(LoginIdBox));
    public VTextBox TOTPBox => Find<VTextBox>(nameof(TOTPBox));
    public VLabel LoginIdLabel => Find<VLabel>(nameof(LoginIdLabel));

    /// <summary>
    /// The IgnoreEvents attribute is placed on PasswordBox and on no other accessor here.
    /// </summary>
    [IgnoreEvents]
    public VPasswordBox PasswordBox => Find<VPasswordBox>(nameof(PasswordBox));
    
    public VButton LoginBtn => Find<VButton>(nameof(LoginBtn));
    public VButton UserBtn => Find<VButton>(nameof(UserBtn));
    public VButton DemoBtn => Find<VButton>(nameof(DemoBtn));
    /// <summary>
    /// TOTPDownloadBtn and ForgotPasswordBtn have a null BgColor and Size.Small, so they appear as
    /// text links rather than filled buttons.
    /// </summary>
    public VButton TOTPDownloadBtn => Find<VButton>(nameof(TOTPDownloadBtn));
    public VButton ForgotPasswordBtn => Find<VButton>(nameof(ForgotPasswordBtn));
    /// <summary>
    /// The order of these accessors has no effect on layout. On screen, Contexts appears above
    /// Translations, following NewRoot.
    /// </summary>
    public VPicker Translations => Find<VPicker>(nameof(Translations));
    public VPicker Contexts => Find<VPicker>(nameof(Contexts));
}
