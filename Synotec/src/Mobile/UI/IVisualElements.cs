/*
 * Three-level layout contract: each IFlexItem exposes its container and root, IFlexContainer adds
 * children, and IFlexRoot adds a mutation counter and the CalcLayout entry point.
 */
using System.Runtime.CompilerServices;

namespace Synotec.Mobile.UI
{
    public interface IFlexItem
    {
        string Name { get; set; }
        IFlexContainer Parent { get; }
        IFlexRoot Root { get; }
        bool Visible { get; set; }
        Visibility Visibility { get; set; }
        FlexSettings Flex { get; set; }
        bool IsDescendedFrom(IFlexContainer container);
        void QueueLayout(string propName, bool viewportOnly);
        FlexEngine.SelfSizeDelegate SelfSize { get; set; }
        void SetNativeFrame();
    }

    public interface IFlexContainer : IFlexItem
    {
        VVisualElementCollection Children { get; }
        void Add(VVisualElement child);
        void Clear();
        /// <summary>
        /// CallerMemberName fills childName when it is omitted: Find&lt;VVisualElement&gt;() called
        /// inside a member named Header passes "Header".
        /// </summary>
        T Find<T>([CallerMemberName] string childName = null) where T : VVisualElement;
        bool ForceLayout { get; set; }
        float?[] CachedSize { get; }
    }

    public interface IFlexRoot : IFlexContainer, IFlexItem
    {
        int MutationId { get; set; }
        /// <summary>
        /// Both flags default to false, so a bare CalcLayout() covers more than the viewport and
        /// does not request immediate running.
        /// </summary>
        void CalcLayout(bool viewportOnly = false, bool runImmediate = false);
    }
}
