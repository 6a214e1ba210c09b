/*
 * Declares the contract a configurator plugin implements: naming, a UI panel, language switching,
 * configuration export, initialization, applying to the machine, producing a patch script, and
 * event exchange.
 */
using System.Windows.Controls;

namespace KioskConfigurator.Plugin
{
    public delegate void OnPluginEventHandler(string eventName, params object[] parameters);

    public interface IPlugin
    {
        event OnPluginEventHandler OnPluginEvent;
        string GetName();
        UserControl GetPanel();
        void SetLanguage(string sLanguage);
        string ExportConfiguration();
        bool Initialize();
        bool ApplyOnMachine();
        string GetKisXmlPatcherScript();
        void PluginEventNotification(string eventName, params object[] parameters);
    }

}
