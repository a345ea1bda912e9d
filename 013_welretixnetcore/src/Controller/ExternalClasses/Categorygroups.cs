/*
 * Groups one object per category key, each with its own class rather than a shared type, so adding
 * a key means adding both a class and a property here. Any group that is never assigned stays
 * null, so readers must check each property before use.
 */
using System.Web;

namespace welreTix.netcore.Controller.ExternalClasses
{
    public class Categorygroups
    {
        public A11yLanguage a11ylanguage { get; set; }
        public BestPracticesGeneral bestpracticesgeneral { get; set; }
        /// <summary>
        /// The diagnostics property has type Diagnostics1 and metrics has Metrics1, so property
        /// names and type names differ here.
        /// </summary>
        public Diagnostics1 diagnostics { get; set; }
        public A11yBestPractices a11ybestpractices { get; set; }
        public BestPracticesTrustSafety bestpracticestrustsafety { get; set; }
        public A11yColorContrast a11ycolorcontrast { get; set; }
        public A11yAria a11yaria { get; set; }
        public Budgets budgets { get; set; }
        public A11yTablesLists a11ytableslists { get; set; }
        public PwaInstallable pwainstallable { get; set; }
        public SeoCrawl seocrawl { get; set; }
        public A11yAudioVideo a11yaudiovideo { get; set; }
        public BestPracticesUx bestpracticesux { get; set; }
        public SeoContent seocontent { get; set; }
        public A11yNavigation a11ynavigation { get; set; }
        public PwaOptimized pwaoptimized { get; set; }
        public A11yNamesLabels a11ynameslabels { get; set; }
        public Metrics1 metrics { get; set; }
        public LoadOpportunities loadopportunities { get; set; }
        public SeoMobile seomobile { get; set; }
        public BestPracticesBrowserCompat bestpracticesbrowsercompat { get; set; }
    }
}
