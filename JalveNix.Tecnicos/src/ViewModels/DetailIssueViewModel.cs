/*
 * Holds one service order for the issue-detail page to bind to. The order is given once, in the
 * constructor, and changes to SelectedOrder raise a change notification.
 */
using JalveNix.Tecnicos.Helpers;
using JalveNix.Tecnicos.Models;
using JalveNix.Tecnicos.Views.Navigation;
using Xamarin.Forms;

namespace JalveNix.Tecnicos.ViewModels
{
    public class DetailIssueViewModel : BindableObject
    {
        #region Attributes

        private ServiceOrder _selectedOrder;

        #endregion Attributes

        #region Propriedades

        public ServiceOrder SelectedOrder
        {
            get { return _selectedOrder; }
            set
            {
                _selectedOrder = value;
                OnPropertyChanged("SelectedOrder");
            }
        }

        #endregion

        #region Construtores

        /// <summary>
        /// Assigning through the property rather than the field raises the SelectedOrder
        /// notification.
        /// </summary>
        public DetailIssueViewModel(ServiceOrder serviceOrder)
        {
            SelectedOrder = serviceOrder;
        }

        #endregion Construtores
    }
}
