/*
 * Edits a list of chip ID strings, either copied from an Asset or passed in as a string array, and
 * writes the result back only when the user confirms. Items is the working copy: add, remove, sort
 * and RFID reads change it, and Validate checks it for blank and repeated entries. OnCofirm then
 * either copies Items into Model.ChipId and hands it to CompleteCommand, or throws it away after a
 * prompt. Load must run first, because the add, tag-read and validate paths use Items directly.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Assets;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Views
{
    public class AssetChipIdListViewModel : DomainObject, ViewModels.IViewModel
    {
        /// <summary>
        /// Direction for the next sort. It starts false, so the first sort is descending, and each
        /// sort flips it.
        /// </summary>
        private bool sortAscending;
        private ObservableCollection<SelectableItem<string>> _items;
        private Asset _model;
        private ObservableCollection<IdNameValueObject> _validationErrors = new ObservableCollection<IdNameValueObject>();

        public AssetChipIdListViewModel()
        {
            AddNewCommand = new ViewModels.AsyncCommand(OnAddNew);
            ConfirmCommand = new ViewModels.AsyncCommand(OnCofirm);
            CancelCommand = new ViewModels.AsyncCommand(OnCancel);
            FilterCommand = new Command(OnFilter);
            RemoveCommand = new Command(OnRemove);
            SortCommand = new Command(OnSort);
            ScanRfidCommand = new ViewModels.AsyncCommand(OnScanRfid);
            GoBackCommand = new ViewModels.AsyncCommand(OnGoBack);
        }

        /// <summary>
        /// Set only by Load when a bool follows the Asset. When false, confirming leaves without
        /// validating or writing anything back.
        /// </summary>
        public bool IsEnabled { get; private set; } = true;
        public ICommand AddNewCommand { get; set; }
        public ICommand CancelCommand { get; set; }
        /// <summary>
        /// Optional callbacks set by Load. CompleteCommand receives the confirmed chip IDs as a
        /// string array. CustomCancelCommand, when present, replaces the default go-back on both
        /// cancel and back navigation.
        /// </summary>
        public ICommand CompleteCommand { get; set; }
        public ICommand ConfirmCommand { get; set; }
        public ICommand CustomCancelCommand { get; set; }
        public ICommand FilterCommand { get; set; }

        public ViewModels.IAsyncCommand GoBackCommand { get; set; }

        public bool IsValid { get; set; }

        public ObservableCollection<SelectableItem<string>> Items
        {
            get { return _items; }
            set { SetProperty(ref _items, value); }
        }

        public Asset Model
        {
            get { return _model; }
            set { SetProperty(ref _model, value); }
        }

        public ICommand RemoveCommand { get; set; }
        public ViewModels.IAsyncCommand ScanRfidCommand { get; set; }
        public ICommand SortCommand { get; set; }

        public ObservableCollection<IdNameValueObject> ValidationErrors
        {
            get { return _validationErrors; }
            set { SetProperty(ref _validationErrors, value); }
        }

        /// <summary>
        /// Reads positional arguments: index 0 is an Asset or a string array, index 1 is a bool for
        /// IsEnabled (Asset only) or CompleteCommand, and index 2 is CustomCancelCommand. For
        /// example, (asset, false) loads the asset's chips read-only, while (ids, cmd) loads ids
        /// and sets CompleteCommand.
        /// </summary>
        public async Task Load(params object[] values)
        {
            if (values != null && values.Any())
            {
                if (values[0] is Asset model)
                {
                    Model = model;

                    // Copy the chips into a new array so edits to Items don't reach Model.ChipId
                    // until confirmation.
                    var chipIds = new string[Model.ChipId.Length];

                    Model.ChipId.CopyTo(chipIds, 0);

                    Items = new ObservableCollection<SelectableItem<string>>(chipIds.Select(x => new SelectableItem<string>(x)));

                    if (values.Length >= 2)
                    {
                        if (values[1] is bool value)
                        {
                            IsEnabled = value;
                        }
                    }
                }

                if (values[0] is string[] items)
                {
                    Items = new ObservableCollection<SelectableItem<string>>(items.Select(x => new SelectableItem<string>(x)));
                }

                // Checked for both kinds of index 0. With an Asset and a bool at index 1, this
                // ICommand test simply fails.
                if (values.Length >= 2)
                {
                    if (values[1] is ICommand completeCommand)
                    {
                        CompleteCommand = completeCommand;
                    }
                }

                if (values.Length >= 3)
                {
                    if (values[2] is ICommand customCancelCommand)
                    {
                        CustomCancelCommand = customCancelCommand;
                    }
                }
            }
        }

        /// <summary>
        /// Adds each read RFID not already listed. Because Items grows inside the loop, repeats
        /// within one read are skipped too; for example, Items [A] and rfids [A, B, B] give [A, B].
        /// </summary>
        public async void OnTagRead(string[] rfids)
        {
            if (rfids is null || !rfids.Any())
            {
                return;
            }

            foreach (var rfid in rfids)
            {
                if (!Items.Any(n => n.Item == rfid))
                {
                    Items.Add(new SelectableItem<string>(rfid));
                }
            }
        }

        /// <summary>
        /// Builds a fresh error collection and swaps it in, so ValidationErrors is cleared when all
        /// checks pass. Null or empty entries add one error and any value appearing more than once
        /// adds another, so [A, "", A] yields both.
        /// </summary>
        internal bool Validate()
        {
            var validationErrors = new ObservableCollection<IdNameValueObject>();

            if (Items.Any(n => string.IsNullOrEmpty(n.Item)))
            {
                validationErrors.Add(IdNameValueObject.CreateNew("ChipId", "There are one or more empty Chips."));
            }

            if (Items.GroupBy(n => n.Item).Any(x => x.Count() > 1))
            {
                validationErrors.Add(IdNameValueObject.CreateNew("ChipId", "There are duplicated Chips."));
            }

            ValidationErrors = validationErrors;

            return IsValid = !validationErrors.Any();
        }

        private async Task OnAddNew()
        {
            // The blank row must be filled in or removed before Validate will pass.
            var newValue = string.Empty;

            Items.Add(new SelectableItem<string>(newValue));
        }

        private async Task OnCancel()
        {
            if (CustomCancelCommand != null)
            {
                CustomCancelCommand.Execute(null);
            }
            else
            {
                await App.BackgroundProcessingService.GoBack();
            }
        }

        /// <summary>
        /// In read-only mode this only goes back. Otherwise a valid list is written to Model and
        /// passed to CompleteCommand before going back. An invalid list prompts, and declining
        /// keeps the user on the page with their edits.
        /// </summary>
        private async Task OnCofirm()
        {
            if (!IsEnabled)
            {
                await App.BackgroundProcessingService.GoBack();
            }
            else
            {
                if (Validate())
                {
                    if (Model != null)
                    {
                        // SequenceEqual compares order, so a sort alone counts as a change and is
                        // written back.
                        if (!Model.ChipId.SequenceEqual(Items.Select(x => x.Item)))
                        {
                            Model.ChipId = Items.Select(x => x.Item).ToArray();
                        }
                    }

                    if (CompleteCommand != null)
                    {
                        CompleteCommand.Execute(Items.Select(n => n.Item).ToArray());
                    }

                    await App.BackgroundProcessingService.GoBack();
                }
                else
                {
                    var discardChanges = await App.AlertService.ShowYesNoQuestion("There is one or more missing or invalid required fields. Do you want discard the changes?");

                    if (discardChanges)
                    {
                        // Reload Items from the untouched Model array so the discarded edits don't
                        // linger in this view model.
                        if (Model != null)
                        {
                            var chipIds = new string[Model.ChipId.Length];

                            Model.ChipId.CopyTo(chipIds, 0);

                            Items = new ObservableCollection<SelectableItem<string>>(chipIds.Select(x => new SelectableItem<string>(x)));
                        }

                        await App.BackgroundProcessingService.GoBack();
                    }
                }
            }
        }

        private async void OnFilter()
        {
            await App.AlertService.ShowMessage("Information", "Coming soon.");
        }

        /// <summary>
        /// With no custom cancel, back navigation runs the full confirm flow, so valid edits are
        /// saved on the way out.
        /// </summary>
        private async Task OnGoBack()
        {
            if (CustomCancelCommand != null)
            {
                CustomCancelCommand.Execute(null);
            }
            else
            {
                await OnCofirm();
            }
        }

        private async void OnRemove()
        {
            if (Items is null || !Items.Any())
            {
                return;
            }

            // Materialise the selection before removing, since removing from Items while
            // enumerating it would throw.
            var selectedItems = Items.Where(x => x.IsSelected).ToList();

            if (selectedItems is null || !selectedItems.Any())
            {
                return;
            }

            var removeItem = await App.AlertService.ShowYesNoQuestion($"You are requesting to delete the selected Chips. " +
                $"Please confirm by clicking Confirm above or click Cancel to abort.");

            if (removeItem)
            {
                selectedItems.ForEach(x => Items.Remove(x));
            }
        }

        private async Task OnScanRfid()
        {
            await App.TagReader.ReadTag();
        }

        private void OnSort()
        {
            if (Items is null || !Items.Any())
            {
                return;
            }

            // The query reads the current collection and is copied into a new one, and replacing
            // Items raises a change for the whole list.
            var sortedItems = sortAscending ? Items.OrderBy(x => x.Item) : Items.OrderByDescending(x => x.Item);

            sortAscending = !sortAscending;

            Items = new ObservableCollection<SelectableItem<string>>(sortedItems);
        }
    }
}
