using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.Categories;
using PribeVio.TESSALink.Model.Tags;
using PribeVio.TESSALink.ViewModels.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.ViewModels.Controls.CategorySelection
{
    /// <summary>
    /// This ViewModel renders and controls category selection when embedded in a FlyoutPage.
    /// </summary>
    public class CategorySelectionViewModel : ViewModel, ICategorySelectionViewModel
    {
        private readonly ICurrentSessionService _currentSessionService;
        private readonly IDomainServiceProxy _domainServiceProxy;
        private readonly INavigationService _navigationService;
        private bool _allExpanded;
        private bool _canSelectCategory;
        private ObservableCollection<ICategory> _categories;
        private object _selectedItem;
        private Tag[] _selectedTag;
        private ObservableCollection<ITag> _tags;
        private ObservableCollection<ITreeViewTagModel> _treeViewTagModels;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="currentUser">CurrentUser</param>
        /// <param name="domainServiceProxy">DomainServiceProxy</param>
        /// <param name="currentSessionService">CurrentSessionService</param>
        /// <param name="navigationService">NavigationService</param>
        public CategorySelectionViewModel(ICurrentUser currentUser, IDomainServiceProxy domainServiceProxy,
            ICurrentSessionService currentSessionService, INavigationService navigationService) : base(currentUser)
        {
            // All three dependencies throw TESSALinkException on null, unlike the other pickers
            // that use ArgumentNullException for some.
            _domainServiceProxy = domainServiceProxy ?? throw new TESSALinkException(nameof(domainServiceProxy));
            _currentSessionService = currentSessionService ?? throw new TESSALinkException(nameof(currentSessionService));
            _navigationService = navigationService ?? throw new TESSALinkException(nameof(navigationService));
            CancelCommand = new RelayCommand(OnCancel);
            SelectCommand = new RelayCommand(OnSelect, () => CanSelectCategory);
            ExpandAllCommand = new RelayCommand(OnExpandAll);
            CollapseAllCommand = new RelayCommand(OnCollapseAll);
        }

        /// <summary>
        /// If true, all nodes are expanded.
        /// </summary>
        public bool AllExpanded
        {
            get
            {
                return _allExpanded;
            }
            set { SetProperty(ref _allExpanded, value); }
        }

        /// <summary>
        /// Cancel command.
        /// </summary>
        public RelayCommand CancelCommand { get; set; }

        /// <summary>
        /// If true, the select category button will be enabled.
        /// </summary>
        public bool CanSelectCategory
        {
            get
            {
                return _canSelectCategory;
            }
            set
            {
                // This setter raises no property change; the select command still updates because
                // SelectedItem calls RaiseCanExecuteChanged after setting it.
                _canSelectCategory = value;
            }
        }

        /// <summary>
        /// The categories.
        /// </summary>
        public ObservableCollection<ICategory> Categories
        {
            get
            {
                return _categories;
            }
            set
            {
                SetProperty(ref _categories, value);
            }
        }

        /// <summary>
        /// Collapse all command.
        /// </summary>
        public RelayCommand CollapseAllCommand { get; set; }

        /// <summary>
        /// Exapnd all command.
        /// </summary>
        public RelayCommand ExpandAllCommand { get; set; }

        /// <summary>
        /// Select command.
        /// </summary>
        public RelayCommand SelectCommand { get; set; }

        /// <summary>
        /// The selected item.
        /// </summary>
        public object SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                SetProperty(ref _selectedItem, value);
                CanSelectCategory = (value != null);
                SelectCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// The selected tags.
        /// </summary>
        public Tag[] SelectedTags
        {
            get { return _selectedTag; }
            set { SetProperty(ref _selectedTag, value); }
        }

        /// <summary>
        /// All tags.
        /// </summary>
        public ObservableCollection<ITag> Tags
        {
            get
            {
                return _tags;
            }
            set
            {
                SetProperty(ref _tags, value);
            }
        }

        /// <summary>
        /// Tree view model.
        /// </summary>
        public ObservableCollection<ITreeViewTagModel> TreeViewTagModels
        {
            get { return _treeViewTagModels; }
            set { SetProperty(ref _treeViewTagModels, value); }
        }

        /// <summary>
        /// Loads this ViewModel.
        /// </summary>
        /// <returns>Task.</returns>
        public async Task Load()
        {
            // Categories and tags must both be loaded before building the tree, since each node
            // looks up its tags in Tags.
            await LoadCategories();
            ObservableCollection<ITreeViewTagModel> model = new ObservableCollection<ITreeViewTagModel>();
            // Roots are categories with a null or empty ParentCategoryId, ordered by name;
            // children are added by recursion in service order.
            foreach (var category in Categories.OrderBy(x => x.Name))
            {
                if (string.IsNullOrEmpty(category.ParentCategoryId))
                {
                    model.Add(GetTreeViewTagModels(category));
                }
            }
            TreeViewTagModels = model;
        }

        /// <summary>
        /// Creates a tree view model item from the tag models.
        /// </summary>
        /// <param name="category">Category to get details from.</param>
        /// <returns><see cref="ITreeViewTagModel"/>.</returns>
        private ITreeViewTagModel GetTreeViewTagModels(ICategory category)
        {
            TreeViewTagModel item = new TreeViewTagModel { Id = category.Id, Name = category.Name, };
            item.Children = new ObservableCollection<TreeViewTagModel>();
            // A category whose parent chain loops back to itself would recurse without end.
            foreach (var child in Categories.Where(x => x.ParentCategoryId == category.Id))
            {
                item.Children.Add((TreeViewTagModel)GetTreeViewTagModels(child));
            }
            List<Tag> tags = new List<Tag>();
            foreach (var tag in category.Tags)
            {
                // Each category tag is matched by id against the loaded tag list so the node holds
                // the full Tag objects; a tag missing from that list is added as null.
                tags.Add(Tags.Cast<Tag>().FirstOrDefault(x => x.Id == tag.Id));
            }
            item.Tags = new ObservableCollection<Tag>(tags.ToArray());
            return item;
        }

        /// <summary>
        /// Loads categories.
        /// </summary>
        /// <returns>Task.</returns>
        private async Task LoadCategories()
        {
            var categories = await _domainServiceProxy.GetServiceProxy<ICategoryDomainService>(_currentSessionService.GetUseConnectedServices()).GetAll(CurrentUser.TenantId);
            Categories = new ObservableCollection<ICategory>(categories);
            // The true argument is passed to the tag service as given; its meaning is defined by
            // ITagDomainService.
            var tags = await _domainServiceProxy.GetServiceProxy<ITagDomainService>(_currentSessionService.GetUseConnectedServices()).GetAll(true);
            Tags = new ObservableCollection<ITag>(tags);
        }

        /// <summary>
        /// On cancel handler.
        /// </summary>
        private void OnCancel()
        {
            // Cancel leaves an empty array rather than null, so callers can read SelectedTags
            // without a null check and see that no tags were chosen.
            SelectedTags = Array.Empty<Tag>();
            // GoBack is not awaited here, so the handler returns before navigation completes.
            _navigationService.GoBack();
        }

        /// <summary>
        /// Collapse all handler.
        /// </summary>
        private void OnCollapseAll()
        {
            AllExpanded = false;
        }

        /// <summary>
        /// Expand all handler.
        /// </summary>
        private void OnExpandAll()
        {
            AllExpanded = true;
        }

        /// <summary>
        /// On select handler.
        /// </summary>
        private void OnSelect()
        {
            // Only the tags of the chosen node are applied, not those of its child categories;
            // SelectedItem must be a TreeViewTagModel.
            SelectedTags = ((TreeViewTagModel)SelectedItem).Tags.ToArray();
            _navigationService.GoBack();
        }
    }

    /// <summary>
    /// A tree view tag model item.
    /// </summary>
    public class TreeViewTagModel : ITreeViewTagModel
    {
        /// <summary>
        /// Child nodes.
        /// </summary>
        public ObservableCollection<TreeViewTagModel> Children { get; set; }

        /// <summary>
        /// Id of node.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Is expanded.
        /// </summary>
        public bool IsExpanded { get; set; }

        /// <summary>
        /// Name of node.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Tags associated with node.
        /// </summary>
        public ObservableCollection<Tag> Tags { get; set; }
    }
}
