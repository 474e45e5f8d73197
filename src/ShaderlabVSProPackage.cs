using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Task = System.Threading.Tasks.Task;
using ShaderlabVSPro.Shaderlab;
using System.IO;
using Path = System.IO.Path;
using Newtonsoft.Json;

namespace ShaderlabVSPro
{
    /// <summary>
    /// This is the class that implements the package exposed by this assembly.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The minimum requirement for a class to be considered a valid package for Visual Studio
    /// is to implement the IVsPackage interface and register itself with the shell.
    /// This package uses the helper classes defined inside the Managed Package Framework (MPF)
    /// to do it: it derives from the Package class that provides the implementation of the
    /// IVsPackage interface and uses the registration attributes defined in the framework to
    /// register itself and its components with the shell. These attributes tell the pkgdef creation
    /// utility what data to put into .pkgdef file.
    /// </para>
    /// <para>
    /// To get loaded into VS, the package must be referred by &lt;Asset Type="Microsoft.VisualStudio.VsPackage" ...&gt; in .vsixmanifest file.
    /// </para>
    /// </remarks>
    [PackageRegistration(UseManagedResourcesOnly = true, AllowsBackgroundLoading = true)]
    [Guid(ShaderlabVSProPackage.PackageGuidString)]
    [ProvideLanguageExtension(ShaderlabVSProPackage.PackageGuidString, ".shader")]
    [ProvideLanguageExtension(ShaderlabVSProPackage.PackageGuidString, ".compute")]
    [ProvideLanguageExtension(ShaderlabVSProPackage.PackageGuidString, ".cginc")]
    [ProvideLanguageExtension(ShaderlabVSProPackage.PackageGuidString, ".glslinc")]
    [ProvideLanguageExtension(ShaderlabVSProPackage.PackageGuidString, ".cg")]
    [ProvideLanguageExtension(ShaderlabVSProPackage.PackageGuidString, ".hlsl")]
    [ProvideLanguageExtension(ShaderlabVSProPackage.PackageGuidString, ".surfshader")]
    [ProvideLanguageExtension(ShaderlabVSProPackage.PackageGuidString, ".std")]
    [ProvideLanguageService(ShaderlabVSProPackage.PackageGuidString, "Shaderlab", 925, DefaultToInsertSpaces = true, QuickInfo = true, EnableLineNumbers = true, MatchBraces = true, EnableCommenting = true, EnableAsyncCompletion = true, MatchBracesAtCaret = true, MaxErrorMessages = 10, ShowSmartIndent = true, ShowCompletion = true, ShowMatchingBrace = true)]
    [ProvideBraceCompletion("Shaderlab")]
    [ProvideLanguageCodeExpansion(ShaderlabVSProPackage.PackageGuidString, "Shaderlab", 925, "Shaderlab", @"$PackageFolder$\Snippets\index.xml", SearchPaths = @"$PackageFolder$\Snippets\1033\", ForceCreateDirs = @"$PackageFolder$\Snippets\1033\")]
    [ProvideLanguageEditorOptionPage(typeof(Shaderlab.ShaderlabFormattingOptions), "Shaderlab", "", "Formatting", "#101")]
    public sealed class ShaderlabVSProPackage : AsyncPackage
    {
        /// <summary>
        /// ShaderlabVSProPackage GUID string.
        /// </summary>
        public const string PackageGuidString = "d93e449d-c6e5-47df-b055-a59430ea68af";

        #region Package Members

        /// <summary>
        /// Initialization of the package; this method is called right after the package is sited, so this is the place
        /// where you can put all the initialization code that rely on services provided by VisualStudio.
        /// </summary>
        /// <param name="cancellationToken">A cancellation token to monitor for initialization cancellation, which can occur when VS is shutting down.</param>
        /// <param name="progress">A provider for progress updates.</param>
        /// <returns>A task representing the async work of package initialization, or an already completed task if there is none. Do not return null from this method.</returns>
        protected override async System.Threading.Tasks.Task InitializeAsync(CancellationToken cancellationToken, IProgress<ServiceProgressData> progress)
        {
            // When initialized asynchronously, the current thread may be a background thread at this point.
            // Do any initialization that requires the UI thread after switching to the UI thread.
            await this.JoinableTaskFactory.SwitchToMainThreadAsync(cancellationToken);
        }

        #endregion
        // Returns this package's options page of type T, loading the package first if it is not
        // loaded yet. Returns null when the service provider or the shell service is missing.
        internal static T GetOptions<T>(IServiceProvider serviceProvider) where T : DialogPage
        {
            if (serviceProvider == null)
            {
                return null;
            }

            // IVsShell is a UI-thread service, so calls from a background thread throw here before
            // any shell call is made.
            ThreadHelper.ThrowIfNotOnUIThread(nameof(GetOptions));

            var shell = serviceProvider.GetService(typeof(SVsShell)) as IVsShell;
            if (shell == null)
                return null;

            IVsPackage package = null;
            // The GUID must be this package's own, otherwise the cast below would not hold for the
            // loaded instance.
            Guid tGuid = new Guid(ShaderlabVSProPackage.PackageGuidString);

            shell.LoadPackage(ref tGuid, out package);
            // GetDialogPage creates the page on first request and returns the same instance
            // afterwards, so every caller sees the same option values.
            return ((ShaderlabVSProPackage)package).GetDialogPage(typeof(T)) as T;
        }
    }

    /// <summary>
    /// Registration attribute that turns on brace completion for a language service by writing
    /// ShowBraceCompletion = 1 into the package's registration data.
    /// </summary>
    internal sealed class ProvideBraceCompletionAttribute : RegistrationAttribute
    {
        private readonly string languages;

        /// <summary>
        /// The name is used as given. It must equal the language service name passed to
        /// ProvideLanguageService ("Shaderlab"), or the value is written under a different language
        /// key.
        /// </summary>
        public ProvideBraceCompletionAttribute(string languageName)
        {
            this.languages = languageName;
        }

        public override void Register(RegistrationAttribute.RegistrationContext context)
        {
            using (RegistrationAttribute.Key key = context.CreateKey(string.Format(@"Languages\Language Services\{0}", languages)))
                key.SetValue("ShowBraceCompletion", 1);
        }

        public override void Unregister(RegistrationAttribute.RegistrationContext context)
        {
        }
    }
}
