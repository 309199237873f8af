using DALVINOR.MAP.Data.Models.Inbox;
using DALVINOR.MAP.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace DALVINOR.MAP.Data.ViewModels
{
    public class NotificationPreferencesSubscriptionViewModel : ObservableObject
    {
        private bool isBusy;
        private string employeeId;
        private Infrastructure.Services.ImageService imgSrv;
        private ObservableCollection<SubscriptionDisplay> categorySubscriptions;
        private readonly Infrastructure.Services.InboxSubscriptionService subscriptionLocalStore;
        private readonly Helpers.NotificationAPIHelper notificationsAPIHelper;

        #region Properties & Commands

        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                SetProperty(ref isBusy, value);
            }
        }
      
        public ObservableCollection<SubscriptionDisplay> Subscriptions
        {
            get => categorySubscriptions;
            set
            {
                SetProperty(ref categorySubscriptions, value);
            }
        }
        public Command SubscriptionSaveTapped { get; }
        public Command ClearLocalCacheCommand { get; }
        public Command<SubscriptionDisplay> SubscriptionTapped { get; }
        public Command CancelTapped { get; }

         #endregion // Properties & Commands
        public NotificationPreferencesSubscriptionViewModel(string employeeNumber)
        {
            employeeId = employeeNumber;
            Subscriptions = new ObservableCollection<SubscriptionDisplay>();
            
            // The save command and the cancel path both go through OnSaveSubscriptions, whose own
            // IsBusy guard keeps a second save from running while the first is still awaiting.
            SubscriptionSaveTapped = new Command(async () => await OnSaveSubscriptions(), CanExecuteCommand);
            SubscriptionTapped = new Command<SubscriptionDisplay>(OnSubscriptionTapped, CanExecuteCommand);
            CancelTapped = new Command(OnCancelTapped, CanExecuteCommand);
            subscriptionLocalStore = new Infrastructure.Services.InboxSubscriptionService();
            notificationsAPIHelper = new NotificationAPIHelper();
            imgSrv = new Infrastructure.Services.ImageService();
        }

        #region Methods

        /// <summary>
        /// Check to see if there have been any changes before leaving
        /// </summary>
        private async void OnCancelTapped()
        {
            if (Subscriptions.IsNotNullOrEmpty())
            {
                //Check for any changes
                var changesExist = Subscriptions.Any(sub => sub.IsTouched || (sub.SubcategoryList != null && sub.SubcategoryList.Any(subcat => subcat.IsTouched)));
                // The prompt appears only when at least one row, top-level or within a category, is touched. Yes closes
                // the page only if the save succeeds, and No discards all edits.
                if (changesExist)
                {
                    var ans = await Application.Current.MainPage.DisplayAlert("Warning", "Unsaved Changes: Do you want to save your subscriptions?", "Yes", "No");
                    if (ans)
                    {
                        await OnSaveSubscriptions();
                    }
                    else
                    {
                        await Application.Current.MainPage.Navigation.PopModalAsync();
                    }
                }
                else
                {
                    await Application.Current.MainPage.Navigation.PopModalAsync();
                }
            }
            else
            {
                await Application.Current.MainPage.Navigation.PopModalAsync();
            }
        }

        internal async void OnAppearing()
        {
            await LoadSubscriptions();
        }
        /// <summary>
        /// Both overloads read IsBusy each time the command asks whether it can run.
        /// </summary>
        private bool CanExecuteCommand(SubscriptionDisplay sub)
        {
            return !IsBusy;
        }

        private bool CanExecuteCommand()
        {
            return !IsBusy;
        }
        /// <summary>
        /// Saving means we need to unsubscribe from topics that are not checked and subscribe to those that are checked
        /// From manage topics
        /// - Unsubscribes are really easy - we can just throw an exception if unsubscribe fails
        /// - Subscribes are more complicated because subscribes might have failed when registration happened
        /// - we will need to go back to the subscription service to see what registrations have failed previously.
        /// </summary>
        /// <returns></returns>
        private async Task OnSaveSubscriptions()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                //Clear our local cache so we don't resubmit them again.
                await subscriptionLocalStore.ClearInboxSubscriptionCacheAsync();
                SharedNotificationHelper.RequestCategoryListToLoadFromLocalCache();
                // Only touched rows with a nonzero SubscriptionsId are sent, one API call each.
                // The first failed call throws, so later rows are not sent and the modal stays
                // open.
                foreach (var category in categorySubscriptions)
                {
                    foreach (var subcat in category.SubcategoryList)
                    {
                        //If any change has been made to the subcategory - submit requested change. 
                        if (subcat.IsTouched && subcat.SubscriptionsId != 0)
                        {
                            System.Console.WriteLine($"Updating subscription id {subcat.SubscriptionsId}");
                            var isSuccessful = await notificationsAPIHelper.SetSubscription(employeeId, subcat.SubscriptionsId, subcat.OptIn);
                            if (!isSuccessful)
                            {
                                throw new InvalidOperationException("Subscription was not saved at API");
                            }
                        }
                    }
                }

                // The modal is closed only after every touched subscription has saved. Any failure
                // jumps to the catch block and leaves the page open with the user's edits still in
                // place.
                await Application.Current.MainPage.Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
                PostMessageToDevice("ERROR", "Error updating subscriptions", "OK");
                System.Console.WriteLine("Error in NotificationPreferencesViewModel:OnSaveSubscriptions " + ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// When user checks a subscription - we need to change the IsTouched Value as that is the listener for another event.
        /// If subscription is for a category - we want to expand/close the view and not select the category. 
        /// </summary>
        /// <param name="selectedSub">subscription selected</param>
        private void OnSubscriptionTapped(SubscriptionDisplay selectedSub)
        {
            var subCatHasContents = false;
            if (IsBusy)
                return;
            if (selectedSub == null)
                return;
            IsBusy = true;

            try
            {
                //Check the IsParent Field
                subCatHasContents = selectedSub.IsParent;
                //If the item that is being queried is not the parent. 
                //This happens when the list is closed NOT from within the view... IS PARENT PROPERTY IS FALSE 
                if (!selectedSub.IsParent)
                {
                    // A child row takes its category's parent OptIn as subCatHasContents. Its copy
                    // in the category's SubcategoryList is set to the opposite of the tapped row's
                    // current OptIn and marked touched.
                    foreach (SubscriptionDisplay subcategory in categorySubscriptions)
                    {
                        //determine the category of selected object local category subscriptions
                        if (selectedSub.Category == subcategory.Category)
                        {
                            subCatHasContents = subcategory.OptIn;
                            //Must be sure to reset the generation of true parent forced by the IsParent property
                            foreach (SubscriptionDisplay catsub in subcategory.SubcategoryList)
                            {
                                //Look for the selected subscription subscriptionid in the list and reset the subcatlist items
                                if (catsub.SubscriptionsId == selectedSub.SubscriptionsId)
                                {
                                    catsub.OptIn = (selectedSub.OptIn) ? false : true;
                                    catsub.IsTouched = true;
                                }
                            }
                            break;
                        }
                    }
                }
                //Else we are in a subscription view making a change. 
                if (subCatHasContents)
                {
                    selectedSub.OptIn = !selectedSub.OptIn;
                    selectedSub.IsTouched = true;
                }

                #region Category Management Of subcategories based on category being checked or unchecked - according to specifications sent from 3rd Party

                //If we are dealing with the parent and it is coming from teh View and has been unchecked - we need to uncheck everyone. 
                if (selectedSub.IsParent && !selectedSub.OptIn)
                {
                    //earch all categories 
                    foreach (SubscriptionDisplay category in categorySubscriptions)
                    {
                        //If the category id of the selected object is equal to the local category id value - set all items in cat to false
                        if (selectedSub.Category == category.Category)
                        {
                            foreach (SubscriptionDisplay subcat in category.SubcategoryList)
                            {
                                subcat.OptIn = false;
                                subcat.IsTouched = true;
                            }
                        }
                    }
                }//ELSE IF this is the parent and might have been checked...
                else if (selectedSub.IsParent && selectedSub.OptIn)
                {
                    //Search all categories
                    foreach (SubscriptionDisplay category in categorySubscriptions)
                    {
                        //If the category id of the selected object is equal to the local category id value - set all items in cat to true
                        if (selectedSub.Category == category.Category)
                        {
                            //Update Show Opt in Box to reflect choices.
                            foreach (SubscriptionDisplay subcat in category.SubcategoryList)
                            {
                                //Set Each OptIn Value to True
                                subcat.OptIn = true;
                                subcat.IsTouched = true;
                            }
                        }
                    }
                }

                #endregion

            }
            catch (Exception)
            {
                // Any exception during a tap is swallowed without an alert, and finally still
                // clears IsBusy.
                return;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Get subscription data and snd down to viewmodels
        /// </summary>
        public async Task LoadSubscriptions()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                Dictionary<string, CategoryDictionary> LocalCategories = await notificationsAPIHelper.GetSubcategoryDictionary(employeeId);

                // If the API returns null, CreateSubscriptionDisplayList returns null and the List
                // constructor throws ArgumentNullException. The catch below then shows the read
                // error.
                var displayList = new List<SubscriptionDisplay>(CreateSubscriptionDisplayList(LocalCategories));

                foreach (var category in displayList)
                {
                    // Each category's SubcategoryList gets a parent header row at index 0, which
                    // the view can use to expand or close the category. It has IsParent = true and
                    // no SubscriptionsId set.
                    category.SubcategoryList.Insert(0,
                        new SubscriptionDisplay()
                        {
                            Category = category.Category,
                            CategoryId = category.CategoryId,
                            CategoryOrderBy = category.CategoryOrderBy,
                            IsParent = true,
                            CategoryIsVisible = category.CategoryIsVisible,
                        });

                    //Set the values of entire category. 
                    foreach (var sub in category.SubcategoryList)
                    {
                        if (sub.IsParent)
                        {
                            // A parent counts as opted in when at least one real child in its
                            // category is opted in. For example, children with OptIn false, true,
                            // false give a parent with OptIn true.
                            sub.OptIn = category.SubcategoryList.Any(x => !x.IsParent && x.Category == sub.Category && x.OptIn);
                        }
                    }
                }
                //This could be locked down into the device running - ONLY when we get to the services I want invoked on the main thread to keep it from crashing 
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    Subscriptions = new ObservableCollection<SubscriptionDisplay>(displayList);
                });
            }
            catch (Exception ex)
            {
                PostMessageToDevice("ERROR", "Error reading subscriptions", "OK");
                System.Console.WriteLine("Error in NotificationPreferencesViewModel:ExecuteLoadSubscriptionsCommand " + ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Create the flat SubscriptionDisplay data object from the hierarchical
        /// category-subscription data object. (This is to make the display layer simpler.)
        /// </summary>
        /// <param name="dctCategory">hierarchical category-subscription dictionary</param>
        /// <returns>A list of subscriptions to display</returns>
        private List<SubscriptionDisplay> CreateSubscriptionDisplayList(Dictionary<string, CategoryDictionary> dctCategory)
        {

            // A null dictionary gives null, not an empty list.
            if (dctCategory == null)
            {
                return null;
            }
            var SubscriptionDisplayList = new List<SubscriptionDisplay>();

            foreach (var kvpCategory in dctCategory)
            {
                var subscriptionParent = new SubscriptionDisplay()
                {
                    Category = kvpCategory.Value.CategoryDto.Category,
                    CategoryId = kvpCategory.Value.CategoryDto.CategoryId.ToString(),
                    CategoryOrderBy = kvpCategory.Value.CategoryDto.CategoryOrderBy,
                    SubcategoryList = new List<SubscriptionDisplay>(),
                    IsParent = true
                };
                
                foreach (var kvpSubcategory in kvpCategory.Value.SubcategoryDictionary)
                {
                    var subscriptionChild = new SubscriptionDisplay(new MemberSubscription(kvpSubcategory.Value));

     
                    subscriptionParent.SubcategoryList.Add(subscriptionChild);

                }
                //Resort Subcategories by subcategory Orderby value
                subscriptionParent.SubcategoryList = subscriptionParent.SubcategoryList.OrderBy(x => x.SubCategoryOrderBy).ToList();
                SubscriptionDisplayList.Add(subscriptionParent);

            }
            //Resort Subscriptions by orderby value
            SubscriptionDisplayList = SubscriptionDisplayList.OrderBy(x => x.CategoryOrderBy).ToList();

            return SubscriptionDisplayList;
        }

        /// <summary>
        /// Failures while showing the alert are swallowed, so reporting an error never throws back
        /// into the caller.
        /// </summary>
        private async void PostMessageToDevice(string title, string message, string okBtn)
        {
            try
            {
                await App.AppNavPage.CurrentPage.DisplayAlert(title, message, okBtn);
            }
            catch (Exception)
            {
                //Do Nothing
            }
        }
        #endregion // Methods
    }
}
