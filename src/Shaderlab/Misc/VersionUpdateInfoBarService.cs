using System;
using System.Diagnostics;
using System.Net;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Imaging;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Threading;
using Newtonsoft.Json.Linq;

namespace ShaderlabVSPro.Shaderlab.Misc
{
    /// <summary>
    /// Tells the user, once per session, that a newer version of the extension is out, with links
    /// to where it can be had.
    /// </summary>
    internal class VersionUpdateInfoBarService : IVsInfoBarUIEvents
    {
        public static VersionUpdateInfoBarService Instance { get; } = new VersionUpdateInfoBarService();

        private bool hasChecked;

        private VersionUpdateInfoBarService()
        {
        }

        /// <summary>
        /// The first call reads the published version off the UI thread; later calls do nothing.
        /// The info bar is shown on the UI thread when the published version is newer than
        /// Constants.VERSION.
        /// </summary>
        public void ShowInfoBaseIfNeeds(IServiceProvider serviceProvider)
        {
            if (hasChecked)
            {
                return;
            }
            hasChecked = true;

            _ = ThreadHelper.JoinableTaskFactory.RunAsync(async () =>
            {
                await TaskScheduler.Default;
                Version published = await GetPublishedVersionAsync();
                if (published == null || published <= new Version(Constants.VERSION))
                {
                    return;
                }

                await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
                ShowInfoBar(serviceProvider, published);
            });
        }

        /// <summary>
        /// Reads {"version": "x.y.z"} from Constants.UpdateURL. An unreachable or unreadable file
        /// gives null, so no info bar is shown.
        /// </summary>
        private static async Task<Version> GetPublishedVersionAsync()
        {
            try
            {
                using (var client = new WebClient())
                {
                    string json = await client.DownloadStringTaskAsync(Constants.UpdateURL);
                    return Version.TryParse((string)JObject.Parse(json)["version"], out Version version) ? version : null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        private void ShowInfoBar(IServiceProvider serviceProvider, Version published)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            var shell = serviceProvider.GetService(typeof(SVsShell)) as IVsShell;
            var factory = serviceProvider.GetService(typeof(SVsInfoBarUIFactory)) as IVsInfoBarUIFactory;
            if (shell == null || factory == null)
            {
                return;
            }

            shell.GetProperty((int)__VSSPROPID7.VSSPROPID_MainWindowInfoBarHost, out object hostObject);
            if (!(hostObject is IVsInfoBarHost host))
            {
                return;
            }

            var model = new InfoBarModel(
                $"Shaderlab {published} is available (installed: {Constants.VERSION}).",
                new[] { new InfoBarHyperlink("Asset Store", Constants.ASSETSTORE), new InfoBarHyperlink("mianbaoduo", Constants.MBD) },
                KnownMonikers.StatusInformation,
                true);

            IVsInfoBarUIElement element = factory.CreateInfoBar(model);
            element.Advise(this, out uint cookie);
            host.AddInfoBar(element);
        }

        public void OnActionItemClicked(IVsInfoBarUIElement infoBarUIElement, IVsInfoBarActionItem actionItem)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            // Each link keeps its address as its action context.
            Process.Start((string)actionItem.ActionContext);
            infoBarUIElement.Close();
        }

        public void OnClosed(IVsInfoBarUIElement infoBarUIElement)
        {
        }
    }
}
