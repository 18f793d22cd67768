/*
 * Handles application startup by creating the main editor window, giving it its title text and
 * showing it on screen.
 */
using System.Windows;

namespace editor
{
    /// <summary>
    /// Логика взаимодействия для App.xaml
    /// </summary>
    public partial class App : Application
    {
        void App_Startup(object sender, StartupEventArgs e)
        {
            MainWindow window = new MainWindow();

            window.Title = "Редактор диаграм вариабельности";

            window.Show();
        }
    }
}
