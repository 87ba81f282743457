/*
 * Works out which level of a feeder hierarchy supplies an inheritable setting for a test. The
 * candidates are the test itself, the nearest folder up its folder chain that does not defer to
 * its parent, or the test's product. Each public Resolve* extension passes per-setting delegates
 * to one generic walk: one says whether a level defers, another reads the setting from that level.
 * The walk also reports, through ref parameters, the id and AvailableObjectType of the level that
 * supplied the value. It recurses up the folder chain, sharing useParent, isMissingSomething and a
 * folder-id dictionary across levels, while container classes give every level one uniform return
 * type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Hawk.Common.BackEndDataObjects.Reporting;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Folders and products are looked up by id in the FeederTestFolderJob and FeederProductJob
    /// instances, so results depend on what those hold at call time.
    /// </summary>
    public static class FeederInheritableTestSettingsUtility
    {

        #region Delegates

        /// <summary>
        /// Getter delegates read a setting from one level; should-use-parent delegates return true
        /// when that level defers to its parent instead of supplying its own value.
        /// </summary>
        public delegate TRet FolderGetInheritableSettingDel<TRet>(FeederTestFolder folder);
        public delegate bool FolderShouldUseParentDel(FeederTestFolder folder);
        public delegate TRet ProductGetInheritableSettingDel<TRet>(FeederProduct product);
        public delegate TRet TestGetInheritableSettingDel<TRet, TTest>(TTest test);
        /// <summary>
        /// Only ResolveAncestorId takes this delegate form; the other entry points pass the test's
        /// flag already evaluated as a bool.
        /// </summary>
        public delegate bool TestShouldUseParentDel<TTest>(TTest test);

        #endregion Delegates

        #region Extension Methods

        /// <summary>
        /// The test object itself serves as the setting when it does not defer, so the result is
        /// the test, a folder's or the product's AssociatedAdvancedSettings. Callers should
        /// initialize the ref pair, because it is left untouched when no level supplies a value.
        /// </summary>
        public static IAssociatedAdvancedSettings ResolveAssociatedAdvancedSettings(this FeederTest test, ref long resolvedAncestorId, ref AvailableObjectType resolvedAncestorType)
        {
            return ResolveInheritableSettings<IAssociatedAdvancedSettings, FeederTest>(
                folderShouldUseParentDel: folder => folder.UtilizeAdvancedSettingParent,
                testShouldUseParent: test.UtilizeAdvancedSettingParent,
                folderGetInheritableSettingDel: folder => folder.AssociatedAdvancedSettings,
                productGetInheritableSettingDel: product => product.AssociatedAdvancedSettings,
                testGetInheritableSettingDel: tst => tst,
                test: test,
                resolvedAncestorId: ref resolvedAncestorId,
                resolvedAncestorType: ref resolvedAncestorType
            );
        }

        /// <summary>
        /// The method groups pick the FeederTest overload of TestGetScheduleSettings by delegate
        /// signature; each level is wrapped in a new InheritableScheduleSettingsContainer whose
        /// RunSettings is the supplying object itself.
        /// </summary>
        public static InheritableScheduleSettingsContainer ResolveScheduleSettings(this FeederTest test, ref long resolvedAncestorId, ref AvailableObjectType resolvedAncestorType)
        {
            return ResolveInheritableSettings<InheritableScheduleSettingsContainer, FeederTest>(
                folderShouldUseParentDel: folder => folder.UtilizeScheduleSettingParent,
                testShouldUseParent: test.UtilizeScheduleSettingParent,
                folderGetInheritableSettingDel: TestFolderGetScheduleSettings,
                productGetInheritableSettingDel: ProductGetScheduleSettings,
                testGetInheritableSettingDel: TestGetScheduleSettings,
                test: test,
                resolvedAncestorId: ref resolvedAncestorId,
                resolvedAncestorType: ref resolvedAncestorType
            );
        }

        /// <summary>
        /// Each level's header, authentication and proxy values are put into a fresh
        /// InheritableRequestSettingsContainer, so the result has one type whichever level supplied
        /// it.
        /// </summary>
        public static InheritableRequestSettingsContainer ResolveRequestSettings(this FeederTest test, ref long resolvedAncestorId, ref AvailableObjectType resolvedAncestorType)
        {
            return ResolveInheritableSettings<InheritableRequestSettingsContainer, FeederTest>(
                folderShouldUseParentDel: folder => folder.UtilizeRequestSettingParent,
                testShouldUseParent: test.UtilizeRequestSettingParent,
                folderGetInheritableSettingDel: TestFolderGetRequestSettings,
                productGetInheritableSettingDel: ProductGetRequestSettings,
                testGetInheritableSettingDel: TestGetRequestSettings,
                test: test,
                resolvedAncestorId: ref resolvedAncestorId,
                resolvedAncestorType: ref resolvedAncestorType
            );
        }

        /// <summary>
        /// The result is the id list of whichever level supplies it, or null (the default for the
        /// list type) when no level does.
        /// </summary>
        public static IList<int> ResolveCustomTestDataElementIds(this FeederTest test, ref long resolvedAncestorId, ref AvailableObjectType resolvedAncestorType)
        {
            return ResolveInheritableSettings<IList<int>, FeederTest>(
                folderShouldUseParentDel: folder => folder.UtilizeCustomTestDataSettingParent,
                testShouldUseParent: test.UtilizeCustomTestDataSettingParent,
                folderGetInheritableSettingDel: folder => folder.ListCustomTestDataElementIds,
                productGetInheritableSettingDel: product => product.ListCustomTestDataElementIds,
                testGetInheritableSettingDel: tst => tst.ListCustomTestDataElementIds,
                test: test,
                resolvedAncestorId: ref resolvedAncestorId,
                resolvedAncestorType: ref resolvedAncestorType
            );
        }

        /// <summary>
        /// Report-side counterpart working on the flyweight; the flyweight itself serves as the
        /// setting when it does not defer, and the result is typed as the light interface.
        /// </summary>
        public static IAssociatedAdvancedSettingsLight ResolveAssociatedAdvancedSettings(this ReportFeederTestFlyweight test, ref long resolvedAncestorId, ref AvailableObjectType resolvedAncestorType)
        {
            return ResolveInheritableSettings<IAssociatedAdvancedSettingsLight, ReportFeederTestFlyweight>(
                folderShouldUseParentDel: folder => folder.UtilizeAdvancedSettingParent,
                testShouldUseParent: test.UtilizeAdvancedSettingParent,
                folderGetInheritableSettingDel: folder => folder.AssociatedAdvancedSettings,
                productGetInheritableSettingDel: product => product.AssociatedAdvancedSettings,
                testGetInheritableSettingDel: tst => tst,
                test: test,
                resolvedAncestorId: ref resolvedAncestorId,
                resolvedAncestorType: ref resolvedAncestorType
            );
        }

        /// <summary>
        /// Same walk as the FeederTest overload; overload resolution on the delegate type selects
        /// the ReportFeederTestFlyweight version of TestGetScheduleSettings.
        /// </summary>
        public static InheritableScheduleSettingsContainer ResolveScheduleSettings(this ReportFeederTestFlyweight test, ref long resolvedAncestorId, ref AvailableObjectType resolvedAncestorType)
        {
            return ResolveInheritableSettings<InheritableScheduleSettingsContainer, ReportFeederTestFlyweight>(
                folderShouldUseParentDel: folder => folder.UtilizeScheduleSettingParent,
                testShouldUseParent: test.UtilizeScheduleSettingParent,
                folderGetInheritableSettingDel: TestFolderGetScheduleSettings,
                productGetInheritableSettingDel: ProductGetScheduleSettings,
                testGetInheritableSettingDel: TestGetScheduleSettings,
                test: test,
                resolvedAncestorId: ref resolvedAncestorId,
                resolvedAncestorType: ref resolvedAncestorType
            );
        }

        #endregion Extension Methods

        #region Helper Methods

        /// <summary>
        /// Runs the generic walk with NoOp getters only to learn which level would supply a
        /// setting, discarding the value. Ids are passed explicitly instead of read from test, so
        /// TTest needs no IFeederTest constraint. Example: the test defers, folder 7 defers with
        /// ParentId 3, folder 3 does not defer, so the result is 3 with type Folder.
        /// </summary>
        public static long ResolveAncestorId<TTest>(FolderShouldUseParentDel folderShouldUseParentDel, TestShouldUseParentDel<TTest> testShouldUseParentDel, long testId, int productId, int testFolderId, TTest test, out AvailableObjectType resolvedAncestorType)
            where TTest:class
        {

            // Same fresh state as the public ResolveInheritableSettings; the ancestor outputs
            // start at Undefined and 0, which is what comes back when no level supplies a value.
            var isMissingSomething = false;
            var useParent = true;
            var dictionaryTestFolderIds = new Dictionary<int, bool>();
            resolvedAncestorType = AvailableObjectType.Undefined;
            long resolvedAncestorId = 0L;

            // The returned value is ignored; only the ref ancestor outputs are used.
            ResolveInheritableSettings<object, TTest>(
                folderShouldUseParentDel : folderShouldUseParentDel,
                testShouldUseParent : testShouldUseParentDel(test),
                folderGetInheritableSettingDel : NoOp,
                productGetInheritableSettingDel: NoOp,
                testGetInheritableSettingDel: NoOp,
                testId: testId,
                productId: productId,
                testFolderId: testFolderId,
                test: test, 
                isMissingSomething:ref isMissingSomething,
                useParent:ref useParent,
                resolvedAncestorId: ref resolvedAncestorId,
                resolvedAncestorType: ref resolvedAncestorType,
                dictionaryTestFolderIds: dictionaryTestFolderIds
            );
            return resolvedAncestorId;
        }

        /// <summary>
        /// Public entry for any IFeederTest: takes the test, product and folder ids from the test
        /// and starts a fresh walk. The ref ancestor outputs are written only when some level
        /// supplies a value or a lookup fails, so otherwise they keep the caller's values.
        /// </summary>
        public static TRet ResolveInheritableSettings<TRet, TTest>(
            FolderShouldUseParentDel folderShouldUseParentDel,
            bool testShouldUseParent,
            FolderGetInheritableSettingDel<TRet> folderGetInheritableSettingDel,
            ProductGetInheritableSettingDel<TRet> productGetInheritableSettingDel,
            TestGetInheritableSettingDel<TRet, TTest> testGetInheritableSettingDel,
            TTest test,
            ref long resolvedAncestorId,
            ref AvailableObjectType resolvedAncestorType) where TTest : class, IFeederTest
        {
            // No lookup has failed yet and deference is assumed until the test says otherwise; the
            // dictionary is shared by every recursive level of this walk.
            var isMissingSomething = false;
            var useParent = true;
            var dictionaryTestFolderIds = new Dictionary<int, bool>();

            return ResolveInheritableSettings<TRet, TTest>(
                folderShouldUseParentDel: folderShouldUseParentDel,
                testShouldUseParent: testShouldUseParent,
                folderGetInheritableSettingDel: folderGetInheritableSettingDel,
                productGetInheritableSettingDel: productGetInheritableSettingDel,
                testGetInheritableSettingDel: testGetInheritableSettingDel,
                testId: test.Id,
                productId: test.ProductId,
                testFolderId: test.TestFolderId,
                test: test,
                isMissingSomething: ref isMissingSomething,
                useParent: ref useParent,
                resolvedAncestorId: ref resolvedAncestorId,
                resolvedAncestorType: ref resolvedAncestorType,
                dictionaryTestFolderIds: dictionaryTestFolderIds
            );
        }

        /// <summary>
        /// Appends a proxy config id to any ITestAuthenticationSettings, creating the list when
        /// null. Returns false for a null target or a non-positive id. The list is capped at 255
        /// entries: with 254 present the id is added and true returned, with 255 nothing is added
        /// and false returned.
        /// </summary>
        public static bool AddProxyConfigId(ITestAuthenticationSettings settings, int id)
        {
            if (settings == null || id <= 0)
            {
                return false;
            }

            if (settings.ListProxyConfigIds == null)
            {
                settings.ListProxyConfigIds = new List<int>();
            }

            var listProxyConfigIds = settings.ListProxyConfigIds;
            var ret = 255 > listProxyConfigIds.Count;
            if (ret)
            {
                listProxyConfigIds.Add(id);
            }

            return ret;
        }


        #endregion Helper Methods

        #region Data Objects
        /// <summary>
        /// Bundles the schedule values read from one level; RunSettings holds the test, folder or
        /// product object that supplied them.
        /// </summary>
        public class InheritableScheduleSettingsContainer
        {
            public ITestRunSettings RunSettings { get; set; }
            public int TestScheduleId { get; set; }
            public int MaintenanceScheduleId { get; set; }
        }

        /// <summary>
        /// Uniform carrier for request headers and authentication values taken from a test, folder
        /// or product, usable wherever ITestAuthenticationSettings is expected.
        /// </summary>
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

            public InheritableRequestSettingsContainer() { }

            /// <summary>
            /// Copies every ITestAuthenticationSettings member; headers come only when the source
            /// also implements IHasRequestHeaders, otherwise ListRequestHeaders is null.
            /// </summary>
            public InheritableRequestSettingsContainer(ITestAuthenticationSettings settings)
            {
                ObjectId = settings.ObjectId;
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
            /// Same 255-entry cap as the proxy list: adds only while fewer than 255 ids are held
            /// and reports whether it did. Unlike the static AddProxyConfigId, any id value is
            /// accepted, including zero or negative.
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
            /// Instance form of the proxy id cap; there is no check on the id value here.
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
            /// Writes authentication rows into the HtmlWriter table without showing secret values:
            /// a present value appears as ****, an absent one as &amp;nbsp;. For the None method
            /// only the type row is written.
            /// </summary>
            public void AppendMonitorContentAuthentication(MivoRia.Common.Core.Web.HtmlWriter ret)
            {
                var authenticationMethodTypeId = AuthenticationMethodTypeId;

                // Casting the byte to the enum and calling ToString gives the member name, or the
                // numeric text if the byte matches no member.
                var authenticationMethodName = ((Interfaces.DataObjects.AvailableAuthenticationMethodType)authenticationMethodTypeId).ToString();
                ret.TableKeyValueRecord("Authentication-Type", authenticationMethodName);

                switch (authenticationMethodTypeId)
                {
                    case (byte)Interfaces.DataObjects.AvailableAuthenticationMethodType.None:
                        break;
                    default:
                        // When the user name is flagged as encrypted but EncryptUserName returns
                        // null for it with the stored key, the row reads INVALID instead of the
                        // masked value.
                        if (HasEncryptedUserName && (FeederTest.EncryptUserName(AuthenticationUserName, AuthenticationPasswordKey) == null))
                        {
                            ret.TableKeyValueRecord("Authentication-Username", "INVALID");
                        }
                        else
                        {
                            // Only whether a user name is present is shown, never the name itself.
                            ret.TableKeyValueRecord("Authentication-Username", AuthenticationUserName == null ? "&nbsp;" : "****");
                        }
                        ret.TableKeyValueRecord("Authentication-Password-Encrypted", AuthenticationPassword == null ? "&nbsp;" : "****");
                        ret.TableKeyValueRecord("Authentication-Password-Key", AuthenticationPasswordKey == null ? "&nbsp;" : "****");
                        break;
                }
            }
        }

        #endregion Data Objects

        #region Resolve Test Functions

        /// <summary>
        /// RunSettings refers to the test object itself, not to a copy of its values.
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
        /// Folder counterpart, selected where the delegate expects a FeederTestFolder.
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
        /// Product counterpart, selected where the delegate expects a FeederProduct.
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
        /// Flattens the test's request and authentication values into a container so every level
        /// yields the same type.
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

        /// <summary>
        /// Folder counterpart of TestGetRequestSettings.
        /// </summary>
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

        /// <summary>
        /// Product counterpart of TestGetRequestSettings.
        /// </summary>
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



        #endregion Resolve Test Functions

        #region Generic Resolve Function

        /// <summary>
        /// On the outermost call the test is asked first; if it does not defer, its value is taken
        /// and Test with testId recorded. Otherwise the folder at testFolderId is checked, and each
        /// folder that defers and has a positive ParentId triggers a recursive call for the parent
        /// with test null and productId 0. useParent and isMissingSomething are ref, so a recursive
        /// call's outcome also controls the remaining steps of every outer call.
        /// </summary>
        private static TRet ResolveInheritableSettings<TRet, TTest>(
            FolderShouldUseParentDel folderShouldUseParentDel,
            bool testShouldUseParent,
            FolderGetInheritableSettingDel<TRet> folderGetInheritableSettingDel,
            ProductGetInheritableSettingDel<TRet> productGetInheritableSettingDel,
            TestGetInheritableSettingDel<TRet, TTest> testGetInheritableSettingDel,
            long testId,
            int productId,
            int testFolderId,
            TTest test,
            ref bool isMissingSomething,
            ref bool useParent,
            ref long resolvedAncestorId,
            ref AvailableObjectType resolvedAncestorType,
            Dictionary<int, bool> dictionaryTestFolderIds) where TTest : class
        {
            // Stays default, null for reference types, when no level supplies a value.
            var ret = default(TRet);

#pragma warning disable S1121 // Assignments should not be made from within sub-expressions
            // Recursive folder calls pass test null, so this step runs only on the outermost call,
            // where useParent takes the test's flag.
            if (null != (object)test)
            {
                if (!(useParent = testShouldUseParent))
                {
                    resolvedAncestorType = AvailableObjectType.Test;
                    resolvedAncestorId = testId;
                    ret = testGetInheritableSettingDel(test);
                }
            }

            // ValidateTestFolderId receives the dictionary shared across the recursion, so every
            // folder on this walk is checked against the same map.
            if (useParent
                && !isMissingSomething
                && FeederTestFolderJob.ValidateTestFolderId(testFolderId, dictionaryTestFolderIds))
            {
                // If Instance is null, folder is null too and the lookup is treated as missing.
                var folder = FeederTestFolderJob.Instance?[testFolderId];
                
                if (null != (object)folder)
                {
                    if (!(useParent = folderShouldUseParentDel(folder)))
                    {
                        resolvedAncestorType = AvailableObjectType.Folder;
                        resolvedAncestorId = testFolderId;
                        ret = folderGetInheritableSettingDel(folder);
                    }
                    else if (0 < folder.ParentId)
                    {
                        // The recursion sets useParent by ref: false if an ancestor folder
                        // supplied the value, which makes the outer call skip the product; still
                        // true if the chain ended at a deferring root. A deferring folder without
                        // a positive ParentId skips recursion, leaves useParent true and falls
                        // through to the product.
                        ret = ResolveInheritableSettings<TRet, TTest>(
                            folderShouldUseParentDel: folderShouldUseParentDel,
                            testShouldUseParent: testShouldUseParent,
                            folderGetInheritableSettingDel: folderGetInheritableSettingDel,
                            productGetInheritableSettingDel: productGetInheritableSettingDel,
                            testGetInheritableSettingDel: testGetInheritableSettingDel,
                            testId: testId,
                            productId: 0,
                            testFolderId: folder.ParentId,
                            test: null,
                            isMissingSomething: ref isMissingSomething,
                            useParent: ref useParent,
                            resolvedAncestorId: ref resolvedAncestorId,
                            resolvedAncestorType: ref resolvedAncestorType,
                            dictionaryTestFolderIds: dictionaryTestFolderIds
                        );
                    }
                }
                else
                {
                    // A missing folder resets the ancestor outputs and sets isMissingSomething,
                    // which blocks the product step and every outer level, so the walk yields
                    // default with Undefined and 0.
                    resolvedAncestorType = AvailableObjectType.Undefined;
                    resolvedAncestorId = 0L;

                    isMissingSomething = true;
                }
            }

            // Recursive calls pass productId 0, so only the outermost call reaches the product,
            // and only when no folder supplied the value and no lookup failed.
            if (useParent
                && !isMissingSomething
                && 0 < productId)
            {
                var product = FeederProductJob.Instance?[productId];
                if (null != (object)product)
                {
                    resolvedAncestorType = AvailableObjectType.Product;
                    resolvedAncestorId = productId;
                    ret = productGetInheritableSettingDel(product);
                }
                else
                {
                    // An unknown product id likewise resets the outputs and marks the walk as
                    // missing something.
                    resolvedAncestorType = AvailableObjectType.Undefined;
                    resolvedAncestorId = 0L;

                    isMissingSomething = true;
                }
            }
#pragma warning restore S1121 // Assignments should not be made from within sub-expressions

            return ret;
        }

        #endregion Generic Resolve Function

        #region Misc Functions

        /// <summary>
        /// Getter for ResolveAncestorId; its object parameter lets it fit each getter delegate, and
        /// it always returns null since only the ancestor outputs are wanted.
        /// </summary>
        private static object NoOp(object a)
        {
            return null;
        }

        #endregion Misc Functions
    }
}
