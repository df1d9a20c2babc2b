// Stand-in for the maker's helper library Progman.WPFAPI, which the host program installs beside
// the plug-in: only the members that the module calls.
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Input;
using Newtonsoft.Json;

namespace Progman.WPFAPI.ViewModels
{
    /// <summary>
    /// Base of the view models: raises property changes.
    /// </summary>
    public class VMBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises <see cref="PropertyChanged"/> for the named property.
        /// </summary>
        public void NotifyPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// A command that runs the action it was given.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> execute;

        public RelayCommand(Action<object> execute)
        {
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            this.execute(parameter);
        }
    }
}

namespace Progman.WPFAPI.Utils
{
    /// <summary>
    /// JSON conversion, handed on to Newtonsoft.Json.
    /// </summary>
    public static class JSonSerializeUtils
    {
        public static string SerializeObject<T>(T value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public static T DeserializeObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }

    /// <summary>
    /// File helpers.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Gets the application's folder under the system temp folder, created when missing and
        /// ending with a separator, so that a file name can be appended to it.
        /// </summary>
        public static string GetApplicationTempPath(string applicationName)
        {
            string path = Path.Combine(Path.GetTempPath(), applicationName);
            Directory.CreateDirectory(path);
            return path.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        }
    }
}
