/*
 * Connects a window to its view model and model: SetModel links the model and view model both
 * ways, the window becomes the data context owner, and the model's Run is called last.
 */
namespace Plugin.ZendeNix.App.Wpf.Base
{
    using System.Windows;

    public static class MvvmFactory
    {
        public static Window CreateWindow<TWindow>(BaseModel model, BaseViewModel viewModel, TWindow view)
            where TWindow : Window
        {
            viewModel.SetModel(model);

            viewModel.Window = view;
            view.DataContext = viewModel;
            model.Run();

            return view;
        }
    }
}
