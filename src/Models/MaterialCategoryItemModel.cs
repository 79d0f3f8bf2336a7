/*
 * Tree node for material categories that adds a display name, child nodes and selection and
 * expansion flags to the base category. DisplayName, IsSelected and IsExpanded raise change
 * notifications through SetProperty. The interface-based constructor copies the category's fields
 * into the main constructor. The main constructor seeds DisplayName with the raw category name and
 * starts with an empty Children collection, so HasItems is false until children are added.
 */
using MovieMaker.Models.CustomerListBoxModel;
using System.Collections.ObjectModel;
using System.Linq;

namespace MovieMaker.MaterialModule.Models
{
    public class MaterialCategoryItemModel : MaterialModelCategory
    {
        public MaterialCategoryItemModel(MovieMaker.Models.Interfaces.ICategory category)
            : this(category.CategoryName, category.Default, category.SortOrder, category.Icon, category.Count, category.IsNew)
        {
        }

        public MaterialCategoryItemModel(string categoryName, bool isDefault, int sortOrder, string icon, int count, bool isNew)
            : base(categoryName, isDefault, sortOrder, icon, count, isNew)
        {
            this.DisplayName = categoryName;
            // HasItems calls Any on Children, so Children must stay non-null.
            this.Children = new ObservableCollection<MaterialCategoryItemModel>();
        }

        private bool isSelected;

        private bool isExpanded;

        public ObservableCollection<MaterialCategoryItemModel> Children { get; set; }

        private string displayName;
        public string DisplayName
        {
            get
            {
                return displayName;
            }
            set
            {
                this.SetProperty(ref this.displayName, value, "DisplayName");
            }
        }

        public bool IsSelected
        {
            get
            {
                return isSelected;
            }

            set
            {
                this.SetProperty(ref this.isSelected, value, "IsSelected");
            }
        }

        public bool IsExpanded
        {
            get
            {
                return isExpanded;
            }

            set
            {
                this.SetProperty(ref this.isExpanded, value, "IsExpanded");
            }
        }

        /// <summary>
        /// IsHot and IsRoot are plain auto-properties that raise no change notification, so set
        /// them before the node is bound.
        /// </summary>
        public bool IsHot { get; set; }

        public bool IsRoot { get; set; }

        /// <summary>
        /// 是否有节点
        /// </summary>
        public bool HasItems
        {
            get
            {
                return this.Children.Any();
            }
        }
    }
}
