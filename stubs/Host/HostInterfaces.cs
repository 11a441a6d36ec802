// Native host stand-in: the interfaces the host hands to the library (ITormeraInterfaces), its features
// validator (a licence authority that allows nothing unless a test allows a feature) and its kernel.
using System.Collections.Generic;
using BelsaTra.Utils;
using IxroVex;
using ManagedInterfaces;

namespace IxroVexHost
{
    public class HostFeaturesValidator : IFeaturesValidator
    {
        private readonly HashSet<EnumTormeraFeatures> allowed = new HashSet<EnumTormeraFeatures>();

        // Only a test's own call allows a feature; the host itself never does.
        public void AllowForTest(EnumTormeraFeatures feature)
        {
            allowed.Add(feature);
        }

        public bool isFeatureAllowed(EnumTormeraFeatures feature, bool showDialog)
        {
            bool isAllowed = allowed.Contains(feature);
            if (!isAllowed && showDialog)
            {
                Logger.Instance().WriteLog(LogLevels.logINFO, "Host: feature " + feature + " is not allowed (upgrade dialog)");
            }
            return isAllowed;
        }
    }

    public class HostInterfaces : ITormeraInterfaces
    {
        public HostInterfaces(HostSettings settings)
        {
            Settings = settings;
            Config = new HostConfig(settings);
            Login = new HostLogin(settings);
            FeaturesValidator = new HostFeaturesValidator();
            ActionsMaster = new TormeraActionsMaster();
            Kernel = new TormeraKernel(this);
            PostProcessor = new HostPostProcessing(Config.getPodcastConfig());
        }

        public HostSettings Settings { get; private set; }
        public HostConfig Config { get; private set; }
        public HostLogin Login { get; private set; }
        public HostFeaturesValidator FeaturesValidator { get; private set; }
        public TormeraActionsMaster ActionsMaster { get; private set; }
        public TormeraKernel Kernel { get; private set; }
        public HostPostProcessing PostProcessor { get; private set; }

        public ITormeraConfig getTormeraConfig()
        {
            return Config;
        }

        public ITormeraKernel getTormeraKernel()
        {
            return Kernel;
        }

        public IFeaturesValidator getFeaturesValidator()
        {
            return FeaturesValidator;
        }

        public ITormeraActionsMaster getTormeraActionsMaster()
        {
            return ActionsMaster;
        }

        public ITormeraLogin getTormeraLogin()
        {
            return Login;
        }

        public PostProcessing.IPostProcessing getPostProcessing()
        {
            return PostProcessor;
        }
    }

    public class TormeraKernel : TormeraKernelBase
    {
        private readonly HostInterfaces interfaces;

        public TormeraKernel(HostInterfaces interfaces)
        {
            this.interfaces = interfaces;
        }

        // How often the host was asked to stop every running action (weak or not).
        public int StopAllCount { get; private set; }

        public override ITormeraInterfaces GetTormeraInterfaces()
        {
            return interfaces;
        }

        public override void StopAllComponents(bool isWeakStopAll)
        {
            StopAllCount++;
            Logger.Instance().WriteLog(LogLevels.logINFO, "Host: stop all components (weak: " + isWeakStopAll + ")");
        }

        protected override void initializeUnmanagedComponentsAndInterfaces()
        {
            Logger.Instance().WriteLog(LogLevels.logINFO, "Host: native components initialised");
        }

        public override string getOwnAppVersionString()
        {
            return interfaces.Settings["AppVersion"];
        }

        public override void ShowUnauthorizedAccessToTormeraViewsDialog()
        {
            Logger.Instance().WriteLog(LogLevels.logERROR, "Host: unauthorized access to the Tormera views (dialog)");
        }
    }
}
