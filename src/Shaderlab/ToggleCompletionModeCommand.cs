/*
 * Stores a completion-mode switch as the boolean ToggleCompletionMode in the "ShaderlabVS"
 * collection of the user settings store. GetCommandState creates the collection and the property,
 * set to false, when they are missing, and shows the stored value as the command's checked state.
 * ExecuteCommand reads that value and writes back its negation. Each call builds a new
 * ShellSettingsManager from the imported service provider.
 */
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.VisualStudio.Commanding;
using Microsoft.VisualStudio.Settings;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Shell.Settings;
using Microsoft.VisualStudio.Text.Editor.Commanding.Commands;
using Microsoft.VisualStudio.Utilities;

namespace ShaderlabVSPro.Shaderlab
{
    [Export(typeof(ICommandHandler))]
    [ContentType("Shaderlab")]
    [Name("ToggleCompletionModeCommand")]
    public class ToggleCompletionModeCommand : ICommandHandler<ToggleCompletionModeCommandArgs>
    {
        #region Properties
        public string DisplayName => "ToggleCompletionModeCommand";

        [Import]
        internal SVsServiceProvider ServiceProvider
        {
            get;
            set;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Reads the flag without a default, so it relies on GetCommandState having created the
        /// property first. A stored false becomes true and the reverse.
        /// </summary>
        public bool ExecuteCommand(ToggleCompletionModeCommandArgs args, CommandExecutionContext executionContext)
        {
            ShellSettingsManager settingsManager = new ShellSettingsManager(ServiceProvider);
            SettingsStore readOnlyStore = settingsManager.GetReadOnlySettingsStore(SettingsScope.UserSettings);
            WritableSettingsStore settingsStore = settingsManager.GetWritableSettingsStore(SettingsScope.UserSettings);
            var currentValue = readOnlyStore.GetBoolean("ShaderlabVS", "ToggleCompletionMode");
            bool newValue = !currentValue;
            settingsStore.SetBoolean("ShaderlabVS", "ToggleCompletionMode", newValue);     
          
            return true;
        }
        /// <summary>
        /// Besides reporting state, this method writes to settings: on first use it seeds the flag
        /// as false and reports unchecked.
        /// </summary>
        public CommandState GetCommandState(ToggleCompletionModeCommandArgs args)
        {
            SettingsManager settingsManager = new ShellSettingsManager(ServiceProvider);
            SettingsStore readOnlyStore = settingsManager.GetReadOnlySettingsStore(SettingsScope.UserSettings);
            if (!readOnlyStore.CollectionExists("ShaderlabVS"))
            {
                WritableSettingsStore settingsStore = settingsManager.GetWritableSettingsStore(SettingsScope.UserSettings);
                settingsStore.CreateCollection("ShaderlabVS");
                settingsStore.SetBoolean("ShaderlabVS", "ToggleCompletionMode", false);
                return new CommandState(isAvailable: true, isChecked: false, null);
            }

            var propertyCollection = readOnlyStore.GetPropertyNames("ShaderlabVS");
            // Handles a collection that exists but lacks the property by adding it as false, again
            // unchecked.
            if (propertyCollection.Count() == 0 || !propertyCollection.Contains("ToggleCompletionMode") )
            {
                WritableSettingsStore settingsStore = settingsManager.GetWritableSettingsStore(SettingsScope.UserSettings);
                settingsStore.SetBoolean("ShaderlabVS", "ToggleCompletionMode", false);
                return new CommandState(isAvailable: true, isChecked: false, null);
            }

            var newValue = readOnlyStore.GetBoolean("ShaderlabVS", "ToggleCompletionMode");
            // isChecked follows the stored flag.
            return new CommandState(isAvailable: true, isChecked: newValue, null);
        }
        #endregion
    }
}
