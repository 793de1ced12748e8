// Stand-in for the licence component of the larger program (Jalsano.WebLicense), which is not
// rebuilt here. It holds no key and refuses every feature of every year.

namespace Jalsano
{
    public class ApplicationHelper
    {
        public static readonly ApplicationHelper Current = new ApplicationHelper();

        public WebLicense.License License { get; } = new WebLicense.License();
    }
}

namespace Jalsano.WebLicense
{
    public enum Access
    {
        KB,
        UBI,
        MSMQCorrection,
        Q2FilingAccess,
        Q4FilingAccess,
        Q5FilingAccess,
        FileGenarationOBC
    }

    public class License
    {
        public FeatureList Features { get; } = new FeatureList();
    }

    public class FeatureList
    {
        public Feature this[string financialYear]
        {
            get { return new Feature(); }
        }
    }

    public class Feature
    {
        public AccessList AccessControls { get; } = new AccessList();
    }

    public class AccessList
    {
        public bool this[Access access]
        {
            get { return false; }
        }
    }
}
