/*
 * Hosts a form's widgets in a white, rounded column: a FormWidgetHostHeaderVView on top and a
 * scroll layout below, whose Widgets container holds FormVWidget items. When the view is detached,
 * it detaches every widget first and then runs the base detach.
 */
using System.Collections.Generic;
using ServiceStack;
using ServiceStack.Text;
using ServiceStack.Common;
using ServiceStack.Web;
using System.Collections.Generic;
using SkiaSharp;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.UI;
using Synotec.Common.ServiceModel;
using Synotec.Mobile.Pages.FormWidgets;

namespace Synotec.Mobile.Pages
{
    public class FormWidgetHostVView : VLayout
    {
		public FormWidgetHostVView()
		{
		    BgColor = "#FFFFFF";
            CornerRadius = VirtualUI.S.CornersAll;
            Flex = new FlexSettings { Direction = FlexDirection.Column, Grow = 1 };
            AddRange(new List<VVisualElement>
            {
                new FormWidgetHostHeaderVView { Name = "Header", Flex = { PreemptLayout = FlexPreempt.Self } },
                new VScrollLayout
                {
                    Name = "WidgetScroller",
                    Flex = { Direction = FlexDirection.Column, Grow = 1 },
                    Children =
                    {
                        new VLayout<FormVWidget>
                        {
                            Name = "Widgets",
                            Flex = { Direction = FlexDirection.Column, Margin = 10.Bottom(), Width = 1 },
                        }
                    }
                }
            });
		}
		public FormWidgetHostHeaderVView Header     => Find(nameof(Header))     as FormWidgetHostHeaderVView;
		public VScrollLayout WidgetScroller         => Find(nameof(WidgetScroller)) as VScrollLayout;
	    public VLayout<FormVWidget> Widgets         => Find(nameof(Widgets))    as VLayout<FormVWidget>;

	    public override void OnDetach()
	    {
	        // Widgets is found by name on each access and can be null, so the loop is guarded.
	        // Each widget in the container gets its own Detach call before base.OnDetach runs for
	        // this view.
	        if (Widgets != null)
                foreach (var widget in Widgets)
	                widget.Detach();

	        base.OnDetach();
	    }
    }
}
