/*
 * Carries the file name and the text sections of an automatic install batch file to event
 * handlers. The sections run in order: begin, before-uninstall, uninstall-old, install-new,
 * after-install, end. The file name is fixed at construction, while each section has a public
 * setter, so a handler that receives the arguments can replace any of them.
 */
using System;

namespace MivoRia.Common.Core.Install {
    public class AutoInstallBatchFileEventArgs : EventArgs {
        public string              FileName      { get; private set; }
        public string              AfterInstall  { get; set; }
        public string              BatchBegin    { get; set; }
        public string              BatchEnd      { get; set; }
        public string              BeforeUninstall { get; set; }
        public string              InstallNew    { get; set; }
        public string              UninstallOld  { get; set; }

        public AutoInstallBatchFileEventArgs(string fileName, string batchBegin, string beforeUninstall, string uninstallOld, string installNew, string afterInstall, string batchEnd) {
            FileName        = fileName;
            BatchBegin      = batchBegin;
            BeforeUninstall = beforeUninstall;
            UninstallOld    = uninstallOld;
            InstallNew      = installNew;
            AfterInstall    = afterInstall;
            BatchEnd        = batchEnd;
        }
    }
}   // end of namespace MivoRia.Common.Core.Install
