/*
 * Displays caller-supplied content inside a fixed-size modal frame with a title and a cancel
 * action. ModalContent becomes the only child of MainStackLayout. CanScroll swaps the last child
 * of RootGrid between RootScrollView and MainStackLayout. Cancel is announced through
 * MessagingCenter, so listeners subscribe to that message on this type rather than to an event.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALVINOR.MAP.Views.ExpenseViews
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class ExpenseGeneralModalView : ContentView
  {
    #region Bindable Properties

    public static readonly BindableProperty CanScrollProperty = BindableProperty.Create(propertyName: nameof(CanScroll), returnType: typeof(bool), declaringType: typeof(ExpenseGeneralModalView), defaultValue: true, defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnCanScrollChanged);
    public bool CanScroll { get => (bool)GetValue(CanScrollProperty); set => SetValue(CanScrollProperty, value); }
    /// <summary>
    /// Runs only when the value actually changes, so the starting arrangement of RootGrid comes
    /// from the XAML, not from this callback.
    /// </summary>
    static void OnCanScrollChanged(BindableObject bindable, object value, object newValue)
    {
      var expenseGeneralModalView = (ExpenseGeneralModalView)bindable;
      var newValueBool = (bool)newValue;

      var rootGrid = expenseGeneralModalView.RootGrid;
      if (newValueBool)
      {
        // Treats the last child of RootGrid as the body slot: it is removed and the chosen
        // container is added back as the new last child. Add(view, 0, 2, 2, 3) places it in
        // columns 0 to 1 and row 2.
        rootGrid.Children.RemoveAt(rootGrid.Children.Count - 1);
        rootGrid.Children.Add(expenseGeneralModalView.RootScrollView, 0, 2, 2, 3);
      }
      else
      {
        rootGrid.Children.RemoveAt(rootGrid.Children.Count - 1);
        rootGrid.Children.Add(expenseGeneralModalView.MainStackLayout, 0, 2, 2, 3);
      }
    }

    public static readonly BindableProperty ModalTitleProperty = BindableProperty.Create(propertyName: nameof(ModalTitle), returnType: typeof(string), declaringType: typeof(ExpenseGeneralModalView), defaultValue: null, defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnModalTitleChanged);
    public string ModalTitle { get => (string)GetValue(ModalTitleProperty); set => SetValue(ModalTitleProperty, value); }
    static void OnModalTitleChanged(BindableObject bindable, object value, object newValue)
    {
      var expenseGeneralModalView = (ExpenseGeneralModalView)bindable;
      expenseGeneralModalView.TitleLabel.Text = (string)newValue;
    }

    public static readonly BindableProperty ModalContentProperty = BindableProperty.Create(propertyName: nameof(ModalContent), returnType: typeof(View), declaringType: typeof(ExpenseGeneralModalView), defaultValue: null, defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnModalContentChanged);
    public View ModalContent { get => (View)GetValue(ModalContentProperty); set => SetValue(ModalContentProperty, value); }
    static void OnModalContentChanged(BindableObject bindable, object value, object newValue)
    {
      var expenseGeneralModalView = (ExpenseGeneralModalView)bindable;
      // Clearing first means the new content replaces the old view instead of being stacked under
      // it.
      expenseGeneralModalView.MainStackLayout.Children.Clear();
      expenseGeneralModalView.MainStackLayout.Children.Add((View)newValue);
    }
    #endregion

    #region Constructors
    public ExpenseGeneralModalView(double widthRequest, double heightRequest, View content = null)
    {
      InitializeComponent();

      RootFrame.WidthRequest = widthRequest;
      RootFrame.HeightRequest = heightRequest;

      // When content is null, nothing changes from the default null, so the change callback does
      // not run and MainStackLayout keeps its XAML children.
      ModalContent = content;
    }
    #endregion

    #region Events
    protected virtual void OnCancelClicked(object sender, EventArgs e)
    {
      // Subscribers must use this exact message name and the ExpenseGeneralModalView sender type
      // to receive the cancel.
      MessagingCenter.Send<ExpenseGeneralModalView>(this, "ExpenseGeneralModalCancel");
    }
    #endregion
  }
}
