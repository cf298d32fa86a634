// Host example: stands in for Revit loading the add-in, showing its button and running its command.
using System;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Host
{
    public static class Program
    {
        public static int Main()
        {
            try
            {
                UIControlledApplication application = new UIControlledApplication();
                Result startup = new RenroRix.ZenlaNia.ApplicationMain().OnStartup(application);
                Console.WriteLine("OnStartup: " + startup);

                PushButton button = application.GetRibbonPanels(Tab.AddIns)
                    .SelectMany(panel => panel.GetItems())
                    .SelectMany(item => item is SplitButton split ? split.GetItems().Cast<RibbonItem>() : new[] { item })
                    .OfType<PushButton>()
                    .First();
                Console.WriteLine("Button: " + button.Name + " -> " + button.ClassName);

                IExternalCommand command = (IExternalCommand)Assembly.LoadFrom(button.AssemblyName).CreateInstance(button.ClassName);
                string message = null;
                // Runs the command once with a fresh UIApplication, whereas Revit runs it each
                // time the button is pressed.
                Result result = command.Execute(new ExternalCommandData(new UIApplication()), ref message, new ElementSet());
                Console.WriteLine("Execute: " + result + (string.IsNullOrEmpty(message) ? "" : " (" + message + ")"));
                return result == Result.Succeeded ? 0 : 1;
            }
            catch (Exception ex)
            {
                // Like Revit reporting a failing add-in: say what stopped it.
                Exception cause = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                Console.WriteLine("The add-in failed: " + cause.GetType().FullName + ": " + cause.Message);
                return 2;
            }
        }
    }
}
