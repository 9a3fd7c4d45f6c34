using ERDDiagram.Model;
using GalaSoft.MvvmLight.Ioc;

namespace ERDDiagram.ViewModel
{
    /// <summary>
    /// Creates the view models with their services; App.xaml holds one as the "Locator" resource,
    /// and MainPage takes its DataContext from <see cref="Main"/>.
    /// </summary>
    public class ViewModelLocator
    {
        static ViewModelLocator()
        {
            SimpleIoc.Default.Register<IDataService, DataService>();
            SimpleIoc.Default.Register<MainViewModel>();
        }

        public MainViewModel Main
        {
            get
            {
                return SimpleIoc.Default.GetInstance<MainViewModel>();
            }
        }
    }
}
