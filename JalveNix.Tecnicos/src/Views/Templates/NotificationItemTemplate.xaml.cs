/*
 * Xamarin.Forms content view whose layout is loaded from markup when constructed.
 */
namespace JalveNix.Tecnicos.Views.Templates {
    public partial class NotificationItemTemplate : global::Xamarin.Forms.ContentView {
        
        public NotificationItemTemplate() {
            // Must run first, before any named child control is accessed.
            InitializeComponent();
        }
    }
}
