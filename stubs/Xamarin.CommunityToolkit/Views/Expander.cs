// Stand-in for Xamarin.CommunityToolkit.UI.Views.Expander: a header that, tapped, shows or hides the content
// made from ContentTemplate. The header's tap recognizer carries a Command, so the stand-in device can tap it.
// Animation settings are kept only (nothing is animated here).
using System;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
    public class Expander : StackLayout
    {
        public static readonly BindableProperty HeaderProperty =
            BindableProperty.Create(nameof(Header), typeof(View), typeof(Expander), null,
                propertyChanged: (b, o, n) => ((Expander)b).OnHeaderChanged((View)o, (View)n));

        public static readonly BindableProperty ContentTemplateProperty =
            BindableProperty.Create(nameof(ContentTemplate), typeof(DataTemplate), typeof(Expander), null,
                propertyChanged: (b, o, n) => ((Expander)b).OnContentTemplateChanged());

        public static readonly BindableProperty IsExpandedProperty =
            BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(Expander), false, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((Expander)b).UpdateContent());

        public static readonly BindableProperty ExpandAnimationLengthProperty =
            BindableProperty.Create(nameof(ExpandAnimationLength), typeof(uint), typeof(Expander), 250u);

        public static readonly BindableProperty CollapseAnimationLengthProperty =
            BindableProperty.Create(nameof(CollapseAnimationLength), typeof(uint), typeof(Expander), 250u);

        public static readonly BindableProperty ExpandAnimationEasingProperty =
            BindableProperty.Create(nameof(ExpandAnimationEasing), typeof(Easing), typeof(Expander), null);

        public static readonly BindableProperty CollapseAnimationEasingProperty =
            BindableProperty.Create(nameof(CollapseAnimationEasing), typeof(Easing), typeof(Expander), null);

        readonly TapGestureRecognizer headerTap;
        View content;

        public Expander()
        {
            Spacing = 0;
            headerTap = new TapGestureRecognizer { Command = new Command(OnHeaderTapped) };
        }

        public event EventHandler Tapped;

        public View Header
        {
            get => (View)GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public DataTemplate ContentTemplate
        {
            get => (DataTemplate)GetValue(ContentTemplateProperty);
            set => SetValue(ContentTemplateProperty, value);
        }

        public bool IsExpanded
        {
            get => (bool)GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }

        public uint ExpandAnimationLength
        {
            get => (uint)GetValue(ExpandAnimationLengthProperty);
            set => SetValue(ExpandAnimationLengthProperty, value);
        }

        public uint CollapseAnimationLength
        {
            get => (uint)GetValue(CollapseAnimationLengthProperty);
            set => SetValue(CollapseAnimationLengthProperty, value);
        }

        public Easing ExpandAnimationEasing
        {
            get => (Easing)GetValue(ExpandAnimationEasingProperty);
            set => SetValue(ExpandAnimationEasingProperty, value);
        }

        public Easing CollapseAnimationEasing
        {
            get => (Easing)GetValue(CollapseAnimationEasingProperty);
            set => SetValue(CollapseAnimationEasingProperty, value);
        }

        void OnHeaderTapped()
        {
            IsExpanded = !IsExpanded;
            Tapped?.Invoke(this, EventArgs.Empty);
        }

        void OnHeaderChanged(View oldHeader, View newHeader)
        {
            if (oldHeader != null)
            {
                oldHeader.GestureRecognizers.Remove(headerTap);
                Children.Remove(oldHeader);
            }
            if (newHeader != null)
            {
                newHeader.GestureRecognizers.Add(headerTap);
                Children.Insert(0, newHeader);
            }
        }

        void OnContentTemplateChanged()
        {
            if (content != null)
                Children.Remove(content);
            content = null;
            UpdateContent();
        }

        void UpdateContent()
        {
            if (IsExpanded)
            {
                if (content == null && ContentTemplate != null)
                    content = (View)ContentTemplate.CreateContent();
                if (content != null && !Children.Contains(content))
                    Children.Add(content);
            }
            else if (content != null)
            {
                Children.Remove(content);
            }
        }
    }
}
