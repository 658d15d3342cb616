/*
 * Exposes the shared EMApplicationViewModel instance as a static property for bindings.
 */
namespace EMApplication.ViewModels {
    internal class ViewModelLocator {
        public static object MainViewModel {
            get { return EMApplicationViewModel.Instance; }
        }
    }
}
