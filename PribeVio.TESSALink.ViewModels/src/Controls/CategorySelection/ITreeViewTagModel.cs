/*
 * Tree node contract. Children are concrete TreeViewTagModel items, so the tree nests recursively;
 * each node has an id, a name, an expansion flag and a Tag collection.
 */
using PribeVio.TESSALink.Model.Tags;
using System.Collections.ObjectModel;

namespace PribeVio.TESSALink.ViewModels.Controls.CategorySelection
{
    public interface ITreeViewTagModel
    {
        ObservableCollection<TreeViewTagModel> Children { get; set; }
        string Id { get; set; }
        bool IsExpanded { get; set; }
        string Name { get; set; }
        ObservableCollection<Tag> Tags { get; set; }
    }
}
