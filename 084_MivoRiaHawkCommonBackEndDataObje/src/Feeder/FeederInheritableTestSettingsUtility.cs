/*
 * Finds which level of a feeder test's hierarchy supplies an inheritable setting, and returns that
 * setting along with the level that supplied it. Each public resolver passes delegates to one
 * recursive private walker. Some delegates read a level's "use parent" flag and others read the
 * setting at test, folder or product level. The walker checks the test, then climbs the folder
 * chain through FeederTestFolderJob.Instance, then falls back to the product from
 * FeederProductJob.Instance, stopping at the first level that does not inherit. A missing folder
 * or product ends the walk with a default result and a zero ancestor. The file also holds the
 * schedule and request setting containers, plus helpers that cap id lists at 255 entries.
 */
using System.Collections.Generic;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Data;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Reporting;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// All members are static, and the resolvers are extension methods on FeederTest and
    /// ReportFeederTestFlyweight.
    /// </summary>
    public static class FeederInheritableTestSettingsUtility
    {
        #region Execution settings methods
        // +Executions

        public delegate bool FolderShouldUseParentDel(FeederTestFolder folder);
        /// <summary>
        /// With these delegates one walker serves every setting: the ShouldUseParent delegates read
        /// a level's inheritance flag, and the Get delegates read the setting at folder, product or
        /// test level; TRet is the setting type and TTest the test type.
        /// </summary>
        public delegate bool TestShouldUseParentDel<in TTest>(TTest test);
        public delegate TRet FolderGetInheritableSettingDel<out TRet>(FeederTestFolder folder);
        public delegate TRet ProductGetInheritableSettingDel<out TRet>(FeederProduct product);
        public delegate TRet TestGetInheritableSettingDel<out TRet, in TTest>(TTest test);

        /// <summary>
        /// When the test does not inherit, the test object itself is returned as its advanced
        /// settings; folders and products yield their AssociatedAdvancedSettings. The ref arguments
        /// receive the type and id of the level that supplied the result, and keep the caller's
        /// values if the folder step is skipped and ProductId is not positive.
        /// </summary>
        public static IAssociatedAdvancedSettings ResolveAssociatedAdvancedSettings(this FeederTest test, ref long resolvedAncestorId,
            ref AvailableObjectType resolvedAncestorType)
        {
            return ResolveInheritableSettings(folder => folder.UtilizeAdvancedSettingParent, test.UtilizeAdvancedSettingParent,
                folder => folder.AssociatedAdvancedSettings, product => product.AssociatedAdvancedSettings, tst => tst,
                test, ref resolvedAncestorId, ref resolvedAncestorType);
        }

        /// <summary>
        /// Each level is wrapped by its private helper into an InheritableScheduleSettingsContainer
        /// whose RunSettings is that level's own object.
        /// </summary>
        public static InheritableScheduleSettingsContainer ResolveScheduleSettings(this FeederTest test, ref long resolvedAncestorId,
            ref AvailableObjectType resolvedAncestorType)
        {
            return ResolveInheritableSettings(folder => folder.UtilizeScheduleSettingParent, test.UtilizeScheduleSettingParent,
                TestFolderGetScheduleSettings, ProductGetScheduleSettings, TestGetScheduleSettings, test,
                ref resolvedAncestorId, ref resolvedAncestorType);
        }

        /// <summary>
        /// Each level is copied into a new InheritableRequestSettingsContainer by assignment, so
        /// its lists and byte arrays are the same references held by the source level.
        /// </summary>
        public static InheritableRequestSettingsContainer ResolveRequestSettings(this FeederTest test, ref long resolvedAncestorId,
            ref AvailableObjectType resolvedAncestorType)
        {
            return ResolveInheritableSettings(folder => folder.UtilizeRequestSettingParent, test.UtilizeRequestSettingParent,
                TestFolderGetRequestSettings, ProductGetRequestSettings, TestGetRequestSettings, test, ref resolvedAncestorId,
                ref resolvedAncestorType);
        }

        /// <summary>
        /// The result is the ListCustomTestDataElementIds value of the first level that does not
        /// inherit, or null/default when the walk finds nothing.
        /// </summary>
        public static IList<int> ResolveCustomTestDataElementIds(this FeederTest test, ref long resolvedAncestorId,
            ref AvailableObjectType resolvedAncestorType)
        {
            return ResolveInheritableSettings(folder => folder.UtilizeCustomTestDataSettingParent, test.UtilizeCustomTestDataSettingParent,
                folder => folder.ListCustomTestDataElementIds, product => product.ListCustomTestDataElementIds,
                tst => tst.ListCustomTestDataElementIds, test, ref resolvedAncestorId, ref resolvedAncestorType);
        }

        /// <summary>
        /// Same walk as the FeederTest overload, but for the report flyweight; the flyweight itself
        /// stands in at test level as an IAssociatedAdvancedSettingsLight.
        /// </summary>
        public static IAssociatedAdvancedSettingsLight ResolveAssociatedAdvancedSettings(this ReportFeederTestFlyweight test,
            ref long resolvedAncestorId, ref AvailableObjectType resolvedAncestorType)
        {
            return ResolveInheritableSettings(folder => folder.UtilizeAdvancedSettingParent, test.UtilizeAdvancedSettingParent,
                folder => folder.AssociatedAdvancedSettings, product => product.AssociatedAdvancedSettings, tst => tst,
                test, ref resolvedAncestorId, ref resolvedAncestorType);
        }

        /// <summary>
        /// Flyweight counterpart of the FeederTest schedule resolver, using the flyweight overload
        /// of TestGetScheduleSettings.
        /// </summary>
        public static InheritableScheduleSettingsContainer ResolveScheduleSettings(this ReportFeederTestFlyweight test, ref long resolvedAncestorId,
            ref AvailableObjectType resolvedAncestorType)
        {
            return ResolveInheritableSettings(folder => folder.UtilizeScheduleSettingParent, test.UtilizeScheduleSettingParent,
                TestFolderGetScheduleSettings, ProductGetScheduleSettings, TestGetScheduleSettings, test,
                ref resolvedAncestorId, ref resolvedAncestorType);
        }

        /// <summary>
        /// Runs the walk with NoOp getters, so only the ancestor id and type are computed and the
        /// setting result is discarded. The ids are passed explicitly, so TTest needs no
        /// IFeederTest constraint. The test flag is obtained by invoking testShouldUseParentDel on
        /// test before the walk starts.
        /// </summary>
        public static long ResolveAncestorId<TTest>(FolderShouldUseParentDel folderShouldUseParentDel,
            TestShouldUseParentDel<TTest> testShouldUseParentDel, long testId, int productId, int testFolderId, TTest test,
            out AvailableObjectType resolvedAncestorType) where TTest : class
        {
            var isMissingSomething = false;
            var useParent = true;
            var dictionaryTestFolderIds = new Dictionary<int, bool>();
            // Both outputs start at zero, so an unresolved walk reports type 0 and id 0.
            resolvedAncestorType = 0;
            long resolvedAncestorId = 0;
            ResolveInheritableSettings<object, TTest>(folderShouldUseParentDel, testShouldUseParentDel.Invoke(test), NoOp,
                NoOp, NoOp, testId, productId, testFolderId, test, ref isMissingSomething, ref useParent, ref resolvedAncestorId,
                ref resolvedAncestorType, dictionaryTestFolderIds);
            return resolvedAncestorId;
        }

        /// <summary>
        /// This is the general entry for an IFeederTest. Id, ProductId and TestFolderId are read
        /// from test, so test must not be null, and each call starts with fresh walk state.
        /// </summary>
        public static TRet ResolveInheritableSettings<TRet, TTest>(FolderShouldUseParentDel folderShouldUseParentDel,
            bool testShouldUseParent, FolderGetInheritableSettingDel<TRet> folderGetInheritableSettingDel,
            ProductGetInheritableSettingDel<TRet> productGetInheritableSettingDel,
            TestGetInheritableSettingDel<TRet, TTest> testGetInheritableSettingDel, TTest test, ref long resolvedAncestorId,
            ref AvailableObjectType resolvedAncestorType) where TTest : class, IFeederTest
        {
            // isMissingSomething records a missing folder or product, and useParent carries
            // whether the last checked level inherits. The dictionary is shared by every
            // ValidateTestFolderId call in one walk.
            var isMissingSomething = false;
            var useParent = true;
            var dictionaryTestFolderIds = new Dictionary<int, bool>();
            return ResolveInheritableSettings(folderShouldUseParentDel, testShouldUseParent, folderGetInheritableSettingDel, productGetInheritableSettingDel, testGetInheritableSettingDel, test.Id, test.ProductId, test.TestFolderId, test, ref isMissingSomething, ref useParent, ref resolvedAncestorId,
                ref resolvedAncestorType, dictionaryTestFolderIds);
        }
        #endregion

        #region Request settings sections
        /// <summary>
        /// Appends id to the proxy list, creating the list when it is null. It returns false
        /// without changes for null settings, an id of zero or below, or a full list. At Count 254
        /// the id is added (making 255); at Count 255 it is refused.
        /// </summary>
        public static bool AddProxyConfigId(ITestAuthenticationSettings settings, int id)
        {
            if ((settings == null)
                || (id <= 0))
            {
                return false;
            }
            if (settings.ListProxyConfigIds == null)
            {
                settings.ListProxyConfigIds = new List<int>();
            }
            var list = settings.ListProxyConfigIds;
            // The cap counts all entries, duplicates included, because the list is not searched
            // before adding.
            var ret = 255 > list.Count;
            if (ret)
            {
                list.Add(id);
            }
            return ret;
        }

        // +Test Settings
        public class InheritableScheduleSettingsContainer
        {
            /// <summary>
            /// Holds the level object itself (test, folder or product) whose run settings apply.
            /// </summary>
            public ITestRunSettings RunSettings { get; set; }
            public int TestScheduleId { get; set; }
            public int MaintenanceScheduleId { get; set; }
        }

        // +Request Settings

        public class InheritableRequestSettingsContainer : ITestAuthenticationSettings
        {
            public long ObjectId { get; set; }
            public IList<FeederAssociatedRequestHeaderFlyweight> ListRequestHeaders { get; set; }
            public byte AuthenticationMethodTypeId { get; set; }
            public string AuthenticationUserName { get; set; }
            public byte[] AuthenticationPassword { get; set; }
            public byte[] AuthenticationPasswordKey { get; set; }
            public bool HasEncryptedUserName { get; set; }
            public byte[] CertificateData { get; set; }
            public bool CertificateIsActive { get; set; }
            public IList<int> ListAuthenticationIds { get; set; }
            public IList<int> ListProxyConfigIds { get; set; }

            /// <summary>
            /// Used with object initializers by the private request helpers.
            /// </summary>
            public InheritableRequestSettingsContainer() { }

            /// <summary>
            /// Copies every ITestAuthenticationSettings member by assignment; the list and array
            /// references are shared with settings, and a null settings argument throws.
            /// </summary>
            public InheritableRequestSettingsContainer(ITestAuthenticationSettings settings)
            {
                ObjectId = settings.ObjectId;
                // Headers are taken only when the source also implements IHasRequestHeaders;
                // otherwise they stay null.
                ListRequestHeaders = (settings as IHasRequestHeaders)?.ListRequestHeaders;
                AuthenticationMethodTypeId = settings.AuthenticationMethodTypeId;
                AuthenticationUserName = settings.AuthenticationUserName;
                AuthenticationPassword = settings.AuthenticationPassword;
                AuthenticationPasswordKey = settings.AuthenticationPasswordKey;
                HasEncryptedUserName = settings.HasEncryptedUserName;
                CertificateData = settings.CertificateData;
                CertificateIsActive = settings.CertificateIsActive;
                ListAuthenticationIds = settings.ListAuthenticationIds;
                ListProxyConfigIds = settings.ListProxyConfigIds;
            }

            /// <summary>
            /// Uses the same 255-entry cap as the static AddProxyConfigId, but the id value is not
            /// checked, so zero or negative ids are accepted. If the list came from a source
            /// object, that object's list grows too.
            /// </summary>
            public bool AddAuthenticationId(int id)
            {
                if (ListAuthenticationIds == null)
                {
                    ListAuthenticationIds = new List<int>();
                }
                var ret = 255 > ListAuthenticationIds.Count;
                if (ret)
                {
                    ListAuthenticationIds.Add(id);
                }
                return ret;
            }

            /// <summary>
            /// Same cap and list sharing as AddAuthenticationId, applied to ListProxyConfigIds.
            /// </summary>
            public bool AddProxyConfigId(int id)
            {
                if (ListProxyConfigIds == null)
                {
                    ListProxyConfigIds = new List<int>();
                }
                var ret = 255 > ListProxyConfigIds.Count;
                if (ret)
                {
                    ListProxyConfigIds.Add(id);
                }
                return ret;
            }

            /// <summary>
            /// Writes authentication details as key/value table rows to the HtmlWriter. Stored
            /// values are never written: a present value shows as **** and a null one as
            /// &amp;nbsp;.
            /// </summary>
            public void AppendMonitorContentAuthentication(HtmlWriter ret)
            {
                var authenticationTypeId = AuthenticationMethodTypeId;
                // Enum ToString gives the member name, or the number when the byte matches no
                // member.
                var authenticationType = ((AvailableAuthenticationMethodType)authenticationTypeId).ToString();
                ret.TableKeyValueRecord("Authentication-Type", authenticationType);
                // For type 0, only the type row is written.
                if (authenticationTypeId == 0)
                {
                    return;
                }
                // For a username flagged as encrypted, EncryptUserName is called with the key and
                // true; a null result writes INVALID instead of the mask.
                if (HasEncryptedUserName && (FeederTest.EncryptUserName(
                        AuthenticationUserName, AuthenticationPasswordKey, true) == null))
                {
                    ret.TableKeyValueRecord("Authentication-Username", "INVALID");
                }
                else
                {
                    ret.TableKeyValueRecord("Authentication-Username",
                        AuthenticationUserName == null ? "&nbsp;" : "****");
                }
                ret.TableKeyValueRecord("Authentication-Password-Encrypted",
                    AuthenticationPassword == null ? "&nbsp;" : "****");
                ret.TableKeyValueRecord("Authentication-Password-Key",
                    AuthenticationPasswordKey == null ? "&nbsp;" : "****");
            }
        }

        /// <summary>
        /// At test level, the test object serves as its own run settings, alongside its two
        /// schedule ids.
        /// </summary>
        private static InheritableScheduleSettingsContainer TestGetScheduleSettings(FeederTest test)
        {
            return new InheritableScheduleSettingsContainer
            {
                RunSettings = test,
                TestScheduleId = test.TestScheduleId,
                MaintenanceScheduleId = test.MaintenanceScheduleId
            };
        }

        /// <summary>
        /// Flyweight version of the test-level schedule wrapper.
        /// </summary>
        private static InheritableScheduleSettingsContainer TestGetScheduleSettings(ReportFeederTestFlyweight test)
        {
            return new InheritableScheduleSettingsContainer
            {
                RunSettings = test,
                TestScheduleId = test.TestScheduleId,
                MaintenanceScheduleId = test.MaintenanceScheduleId
            };
        }

        /// <summary>
        /// Folder-level wrapper; the folder serves as the run settings.
        /// </summary>
        private static InheritableScheduleSettingsContainer TestFolderGetScheduleSettings(FeederTestFolder folder)
        {
            return new InheritableScheduleSettingsContainer
            {
                RunSettings = folder,
                TestScheduleId = folder.TestScheduleId,
                MaintenanceScheduleId = folder.MaintenanceScheduleId
            };
        }

        /// <summary>
        /// Product-level wrapper, reached only when the test and every checked folder inherit.
        /// </summary>
        private static InheritableScheduleSettingsContainer ProductGetScheduleSettings(FeederProduct product)
        {
            return new InheritableScheduleSettingsContainer
            {
                RunSettings = product,
                TestScheduleId = product.TestScheduleId,
                MaintenanceScheduleId = product.MaintenanceScheduleId
            };
        }

        /// <summary>
        /// Builds a request container from the test's own request and authentication properties;
        /// the folder and product helpers below do the same for their levels.
        /// </summary>
        private static InheritableRequestSettingsContainer TestGetRequestSettings(FeederTest test)
        {
            return new InheritableRequestSettingsContainer
            {
                ObjectId = test.ObjectId,
                ListRequestHeaders = test.ListRequestHeaders,
                AuthenticationMethodTypeId = test.AuthenticationMethodTypeId,
                AuthenticationUserName = test.AuthenticationUserName,
                AuthenticationPassword = test.AuthenticationPassword,
                AuthenticationPasswordKey = test.AuthenticationPasswordKey,
                HasEncryptedUserName = test.HasEncryptedUserName,
                CertificateData = test.CertificateData,
                CertificateIsActive = test.CertificateIsActive,
                ListAuthenticationIds = test.ListAuthenticationIds,
                ListProxyConfigIds = test.ListProxyConfigIds
            };
        }

        private static InheritableRequestSettingsContainer TestFolderGetRequestSettings(FeederTestFolder folder)
        {
            return new InheritableRequestSettingsContainer
            {
                ObjectId = folder.ObjectId,
                ListRequestHeaders = folder.ListRequestHeaders,
                AuthenticationMethodTypeId = folder.AuthenticationMethodTypeId,
                AuthenticationUserName = folder.AuthenticationUserName,
                AuthenticationPassword = folder.AuthenticationPassword,
                AuthenticationPasswordKey = folder.AuthenticationPasswordKey,
                HasEncryptedUserName = folder.HasEncryptedUserName,
                CertificateData = folder.CertificateData,
                CertificateIsActive = folder.CertificateIsActive,
                ListAuthenticationIds = folder.ListAuthenticationIds,
                ListProxyConfigIds = folder.ListProxyConfigIds
            };
        }

        private static InheritableRequestSettingsContainer ProductGetRequestSettings(FeederProduct product)
        {
            return new InheritableRequestSettingsContainer
            {
                ObjectId = product.ObjectId,
                ListRequestHeaders = product.ListRequestHeaders,
                AuthenticationMethodTypeId = product.AuthenticationMethodTypeId,
                AuthenticationUserName = product.AuthenticationUserName,
                AuthenticationPassword = product.AuthenticationPassword,
                AuthenticationPasswordKey = product.AuthenticationPasswordKey,
                HasEncryptedUserName = product.HasEncryptedUserName,
                CertificateData = product.CertificateData,
                CertificateIsActive = product.CertificateIsActive,
                ListAuthenticationIds = product.ListAuthenticationIds,
                ListProxyConfigIds = product.ListProxyConfigIds
            };
        }
        #endregion

        /// <summary>
        /// Checks the test, then the folder chain, then the product. The first level whose parent
        /// flag is false supplies the result and sets the ancestor type and id. Recursion climbs
        /// ParentId with productId 0 and a null test, so only the outermost call reaches the
        /// product step.
        /// </summary>
        private static TRet ResolveInheritableSettings<TRet, TTest>(FolderShouldUseParentDel folderShouldUseParentDel,
            bool testShouldUseParent, FolderGetInheritableSettingDel<TRet> folderGetInheritableSettingDel,
            ProductGetInheritableSettingDel<TRet> productGetInheritableSettingDel,
            TestGetInheritableSettingDel<TRet, TTest> testGetInheritableSettingDel, long testId, int productId, int testFolderId,
            TTest test, ref bool isMissingSomething, ref bool useParent, ref long resolvedAncestorId,
            ref AvailableObjectType resolvedAncestorType, Dictionary<int, bool> dictionaryTestFolderIds) where TTest : class
        {
            TRet ret = default(TRet);
            // A null test, as in recursive calls, skips the test level and keeps the useParent
            // value passed in by the caller.
            if (test != null)
            {
                useParent = testShouldUseParent;
                if (!useParent)
                {
                    resolvedAncestorType = AvailableObjectType.FeederTest;
                    resolvedAncestorId = testId;
                    return testGetInheritableSettingDel(test);
                }
            }
            // The folder step runs only while inheritance is still wanted and nothing is missing;
            // ValidateTestFolderId receives the shared dictionary for every folder in the chain.
            if (useParent && !isMissingSomething && FeederTestFolderJob.ValidateTestFolderId(testFolderId, dictionaryTestFolderIds))
            {
                // A null job instance or an unknown id is handled as a missing folder.
                var folder = FeederTestFolderJob.Instance?[testFolderId];
                if (folder != null)
                {
                    useParent = folderShouldUseParentDel(folder);
                    if (!useParent)
                    {
                        resolvedAncestorType = AvailableObjectType.FeederTestFolder;
                        resolvedAncestorId = testFolderId;
                        return folderGetInheritableSettingDel(folder);
                    }
                    // Example: the test inherits, folder 7 inherits and has ParentId 3, and folder
                    // 3 does not inherit. The recursive call returns folder 3's setting with
                    // useParent false and the ancestor set to FeederTestFolder, 3, so the product
                    // step below is skipped.
                    if (folder.ParentId > 0)
                    {
                        ret = ResolveInheritableSettings(folderShouldUseParentDel, testShouldUseParent,
                            folderGetInheritableSettingDel, productGetInheritableSettingDel, testGetInheritableSettingDel, testId,
                            0, folder.ParentId, default(TTest), ref isMissingSomething, ref useParent, ref resolvedAncestorId,
                            ref resolvedAncestorType, dictionaryTestFolderIds);
                    }
                }
                else
                {
                    // A missing folder clears the ancestor and sets isMissingSomething, which also
                    // blocks the product step, so the caller receives default.
                    resolvedAncestorType = 0;
                    resolvedAncestorId = 0;
                    isMissingSomething = true;
                }
            }
            // useParent is still true here only when every checked level inherits; recursive calls
            // pass productId 0, so only the outermost call consults the product.
            if (useParent && !isMissingSomething && (productId > 0))
            {
                var product = FeederProductJob.Instance?[productId];
                if (product != null)
                {
                    resolvedAncestorType = AvailableObjectType.FeederProduct;
                    resolvedAncestorId = productId;
                    return productGetInheritableSettingDel(product);
                }
                // A missing product also clears the ancestor and yields default.
                resolvedAncestorType = 0;
                resolvedAncestorId = 0;
                isMissingSomething = true;
            }
            // ret is default unless a recursive call found a folder setting higher in the chain.
            return ret;
        }

        /// <summary>
        /// Returns null for any argument; ResolveAncestorId passes it for all three getters, so no
        /// setting is read during that walk.
        /// </summary>
        private static object NoOp(object a)
        {
            return null;
        }
    }
}
