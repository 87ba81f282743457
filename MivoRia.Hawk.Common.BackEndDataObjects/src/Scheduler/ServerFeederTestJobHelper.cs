using System.Collections.Generic;
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler
{

    public static class ServerFeederTestJobHelper
    {
        /// <summary>
        /// get custom test data elements for a given test.
        /// The element's ids in the test's listCustomTestDataElementIds take is override versus the test folder ids, and test folder ids take the priority over the product ids.
        /// The element's ids in the test folder's listCustomTestDataElementIds take is override versus the parent test folder ids, and the current test folder ids take the priority over the parent ids.
        /// The product's element's ids in the product's listCustomTestDataElementIds take is override versus the parent product ids, and the current product ids take the priority over the parent ids.
        /// </summary>
        public static IList<FeederCustomTestDataElementFlyweight> GetCustomTestDataElements(int productId, int testFolderId, FeederTest test, Dictionary<int, bool> dictionaryTestFolderIds)
        {
            List<FeederCustomTestDataElementFlyweight> retVal = null;
            FeederCustomTestDataElement customTestDataElement;
            var isMissingSomething = false;
            var useParent = true;
            var finalTestDataElementIds = GetListCustomTestDataElementIds(productId, testFolderId, test, ref isMissingSomething, ref useParent, dictionaryTestFolderIds);
            var count = finalTestDataElementIds?.Count ?? 0;
            if (0 < count)
            {
                int customTestDataElementId, i;
                // Sized one above the id count so the dictionary need not grow while duplicates
                // are filtered.
                var dictionaryCustomTestDataElementIds = new Dictionary<int, bool>(1 + count);
                for (i = 0; i < count; ++i)
                {
                    customTestDataElementId = finalTestDataElementIds[i];
                    // Ids with no element in the job's table are skipped, so a stale id in a list
                    // never reaches the result.
                    customTestDataElement = FeederCustomTestDataElementJob.Instance[customTestDataElementId];
                    if (null != customTestDataElement)
                    {
                        // The list is created only once a real element is found; a test whose ids
                        // all miss, or that has none, yields null rather than an empty list.
                        if (null == retVal)
                        {
                            retVal = new List<FeederCustomTestDataElementFlyweight>();
                        }

                        // An id listed twice is copied once, keeping the position of its first
                        // occurrence.
                        if (!dictionaryCustomTestDataElementIds.TryGetValue(customTestDataElementId, out var _))
                        {
                            dictionaryCustomTestDataElementIds[customTestDataElementId] = true;
                            // Each caller receives its own flyweight clone, never the shared
                            // element held by the job.
                            retVal.Add(customTestDataElement.CloneFlyweight());
                        }
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// get request headers for a given test.
        /// The header's names in the test's ListRequestHeaders take is override versus the test folder names, and test folder names take the priority over the product names.
        /// The header's names in the test folder's ListRequestHeaders take is override versus the parent test folder names, and the current test folder names take the priority over the parent names.
        /// The product's header's names in the product's ListRequestHeaders take is override versus the parent product names, and the current product names take the priority over the parent names.
        /// </summary>
        public static IList<FeederAssociatedRequestHeaderFlyweight> GetListRequestHeaders(int productId, int testFolderId, FeederTest feederTest)
        {
            var useParent = true;
            var isMissingSomething = false;
            var dictionaryTestFolderIds = new Dictionary<int, bool>();
            return GetListRequestHeaders(productId, testFolderId, feederTest, ref isMissingSomething, ref useParent, dictionaryTestFolderIds);
        }

        /// <summary>
        /// get request headers for a given test.
        /// The header's names in the test's ListRequestHeaders take is override versus the test folder names, and test folder names take the priority over the product names.
        /// The header's names in the test folder's ListRequestHeaders take is override versus the parent test folder names, and the current test folder names take the priority over the parent names.
        /// The product's header's names in the product's ListRequestHeaders take is override versus the parent product names, and the current product names take the priority over the parent names.
        /// </summary>
        public static IList<FeederAssociatedRequestHeaderFlyweight> GetListRequestHeaders(int productId, int testFolderId, FeederTest test, ref bool isMissingSomething, ref bool useParent, Dictionary<int, bool> dictionaryTestFolderIds)
        {
            IList<FeederAssociatedRequestHeaderFlyweight> retVal = null;
            if (null != test)
            {
                // The test decides first; when it does not defer to its parent, its own headers
                // win and both later blocks are skipped because useParent is now false.
                useParent = test.UtilizeRequestSettingParent;
                if (!useParent)
                {
                    retVal = test.ListRequestHeaders;
                }
            }
            
            // A folder is consulted only while the chain still defers upward and nothing has yet
            // been found missing. The folder ids dictionary is passed to the validator, which
            // receives the same instance across the whole recursion.
            if (useParent
                && !isMissingSomething
                && FeederTestFolderJob.ValidateTestFolderId(testFolderId, dictionaryTestFolderIds))
            {
                var testFolder = FeederTestFolderJob.Instance[testFolderId];
                if (null != testFolder)
                {
                    useParent = testFolder.UtilizeRequestSettingParent;
                    if (!useParent)
                    {
                        retVal = testFolder.ListRequestHeaders;
                    }
                    else if (0 < testFolder.ParentId)
                    {
                        // The recursion passes product 0 so the product is consulted once, by the
                        // outermost call, after the whole folder chain has deferred. Because
                        // useParent is by ref, a parent that answers sets it false and stops that
                        // product lookup here too.
                        retVal = GetListRequestHeaders(0, testFolder.ParentId, null, ref isMissingSomething, ref useParent, dictionaryTestFolderIds);
                    }
                }
                else
                {
                    // An id that passed validation but has no folder halts the walk: the product
                    // block is skipped and the value found so far is returned, which may be null.
                    isMissingSomething = true;
                }
            }

            // The product is the last fallback and is reached only when every level deferred; its
            // list replaces anything set earlier.
            if (useParent
                && !isMissingSomething
                && 0 < productId)
            {
                var product = FeederProductJob.Instance[productId];
                if (null != product)
                {
                    // The product's own list is taken as is; these lines go no higher than the
                    // product itself.
                    retVal = product.ListRequestHeaders;
                }
                else
                {
                    isMissingSomething = true;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Mirror of the request header walk, driven by the custom test data flags: test, then the
        /// folder chain, then the product, with the first level that does not defer supplying the
        /// list.
        /// </summary>
        static IList<int> GetListCustomTestDataElementIds(int productId, int testFolderId, FeederTest test, ref bool isMissingSomething, ref bool useParent, Dictionary<int, bool> dictionaryTestFolderIds)
        {
            IList<int> retVal = null;
            if (null != test)
            {
                useParent = test.UtilizeCustomTestDataSettingParent;
                if (!useParent)
                {
                    retVal = test.ListCustomTestDataElementIds;
                }
            }

            if (useParent
                && !isMissingSomething
                && FeederTestFolderJob.ValidateTestFolderId(testFolderId, dictionaryTestFolderIds))
            {
                var testFolder = FeederTestFolderJob.Instance[testFolderId];
                if (null != testFolder)
                {
                    useParent = testFolder.UtilizeCustomTestDataSettingParent;
                    if (!useParent)
                    {
                        retVal = testFolder.ListCustomTestDataElementIds;
                    }
                    else if (0 < testFolder.ParentId) 
                    {
                        // Product 0 keeps the product lookup for the outermost call, which runs
                        // only if the whole chain still defers.
                        retVal = GetListCustomTestDataElementIds(0, testFolder.ParentId, null, ref isMissingSomething, ref useParent, dictionaryTestFolderIds);
                    }
                }
                else
                {
                    isMissingSomething = true;
                }
            }

            if (useParent
                && !isMissingSomething
                && 0 < productId)
            {
                var product = FeederProductJob.Instance[productId];
                if (null != product)
                {
                    retVal = product.ListCustomTestDataElementIds;
                }
                else
                {
                    isMissingSomething = true;
                }
            }

            return retVal;
        }
    }
}
