/*
 * Base for widget presenters that hold a model, a parent page presenter and a view. Initialise
 * calls the subclass's InitialiseView, which must assign VView before UpdatePath is called on it
 * with the parent's VPage. Dispose detaches the view when it is a VElement and clears all three
 * references.
 */
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.Models;
using Synotec.Mobile.UI;

namespace Synotec.Mobile.Presenters.Widgets
{
	public abstract class WidgetPresenterBase<M, V, P> : VirtualUI, 
	IWidgetPresenter
	where M : class, new() 
	where V : VLayout
	where P : class, IPagePresenter
	{
		protected abstract void InitialiseView();

		public WidgetPresenterBase(M model, P parent)
		{
			Model = model;
			Parent = parent;
		}

		public virtual void Initialise()
		{
			InitialiseView();
			this.VView.UpdatePath(Parent.VPage);
		}

		public M Model { get; protected set; }
		public P Parent { get; protected set; }
		public V VView { get; protected set; }

        public override void Dispose()
        {
            var v = VView as VElement;
            if (v != null)
                v.Detach();

			VView = null;
			Model = default(M);
			Parent = default(P);
		}
	}
}
