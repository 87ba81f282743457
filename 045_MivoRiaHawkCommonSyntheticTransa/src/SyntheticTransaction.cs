/*
 * Holds a recorded synthetic transaction as an ordered list of steps plus two string dictionaries
 * of stored variables, one global and one ordinary. Add links each new step to the previous last
 * step and to this transaction, and the copy constructor rebuilds its list through Add so copies
 * are linked the same way. A current step index, set from outside, drives CurrentStep, NextStep
 * and the completion checks. Before use, Validate prunes and checks the step structure and makes
 * sure one step logs data. ApplyImplicitStepItems inserts extra implicit items before
 * XPath-located actions and pause items derived from setSpeed.
 */
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text;

namespace MivoRia.Hawk.Common.Synthetic.Transaction
{
    [DataContract]
    public class SyntheticTransaction : ICloneable
    {
        private List<SyntheticTransactionStep> _listSteps = new List<SyntheticTransactionStep>();
        /// <summary>
        /// Both dictionaries use the default string comparer, so keys match ordinally and
        /// case-sensitively; the Add methods trim keys but the Get and Remove methods do not.
        /// </summary>
        private Dictionary<string, string> _dictionaryStoredGlobalVariables = new Dictionary<string, string>();
        private Dictionary<string, string> _dictionaryStoredVariables = new Dictionary<string, string>();

        private bool _dynamicStepOnNewPage;
        /// <summary>
        /// No range check applies: below zero or at or past CountSteps, CurrentStep and
        /// CurrentStepItem return null. At or past CountSteps the transaction also reports itself
        /// complete.
        /// </summary>
        private int _currentStepIndex;


        public int CountGlobalVariables => _dictionaryStoredGlobalVariables.Count;
        public int CountSteps => _listSteps.Count;
        public SyntheticTransactionStep CurrentStep
        {
            get
            {
                SyntheticTransactionStep result = null;

                if (_currentStepIndex >= 0 && _currentStepIndex < _listSteps.Count) result = _listSteps[_currentStepIndex];

                return result;
            }
        }
        public bool DynamicStepOnNewPage
        {
            get => _dynamicStepOnNewPage;
            set => _dynamicStepOnNewPage = value;
        }
        public SyntheticTransactionStep NextStep
        {
            get
            {
                SyntheticTransactionStep result = null;

                if (_currentStepIndex >= 0 && (_currentStepIndex + 1) < _listSteps.Count)
                    result = _listSteps[_currentStepIndex + 1];

                return result;
            }
        }

        public SyntheticTransactionStepItem CurrentStepItem
        {
            get
            {
                SyntheticTransactionStepItem result = null;
                SyntheticTransactionStep currentStep = CurrentStep;

                if (currentStep != null)
                    result = currentStep.CurrentItem;

                return result;
            }
        }

        public int CurrentStepIndex { get => _currentStepIndex; set => _currentStepIndex = value; }

        public Dictionary<string, string> DictionaryGlobalVariables => _dictionaryStoredGlobalVariables;

        public SyntheticTransactionStep FirstStep => 0 < _listSteps.Count ? _listSteps[0] : null;

        public bool HasAnyLogableSteps
        {
            get
            {
                int countSteps = _listSteps.Count;
                // An empty list yields false without entering the loop; otherwise the result turns
                // true at the first step with LogData set.
                bool result = 0 < countSteps;

                if (result)
                {
                    result = false;

                    for (int index = 0; index < countSteps; index++)
                    {
                        if (_listSteps[index].LogData)
                        {
                            result = true;
                            break;
                        }
                    }
                }

                return result;
            }
        }

        public bool HasDynamicMacroUsage
        {
            get
            {
                bool result = false;

                foreach (SyntheticTransactionStep step in _listSteps)
                {
                    // Reassigned per step and the loop stops on the first true, so the result is
                    // true if any step reports dynamic macro usage and false for an empty list.
                    result = step.HasDynamicMacroUsage;

                    if (result)
                    {
                        break;
                    }
                }

                return result;
            }
        }

        public SyntheticTransactionStep LastStep => 0 < _listSteps.Count ? _listSteps[_listSteps.Count - 1] : null;

        /// <summary>
        /// The setter ignores its value once the list exists, so the getter hands out the live internal
        /// list; only an instance created without its initializers takes a copy of the value.
        /// Steps added directly to it are not linked to their neighbours or to this transaction the
        /// way Add links them.
        /// </summary>
        [DataMember]
        public IList<SyntheticTransactionStep> ListSteps
        {
            get { return _listSteps; }
            set { if (_listSteps == null) _listSteps = value != null ? new List<SyntheticTransactionStep>(value) : new List<SyntheticTransactionStep>(); }
        }

        /// <summary>
        /// With three steps, index 3 is complete, while IsTransactionCompleteAfterCurrentStep is
        /// already true at index 2; a negative index is never complete.
        /// </summary>
        public bool IsTransactionComplete => _currentStepIndex >= _listSteps.Count;

        public bool IsTransactionCompleteAfterCurrentStep => (_currentStepIndex + 1) >= _listSteps.Count;

        public SyntheticTransaction()
        {
        }

        /// <summary>
        /// Field initializers have already created the empty list and dictionaries. Each source
        /// step is copied through its own copy constructor and re-linked by Add. Stored variables
        /// and the current step index are not copied, so a clone starts at index zero with no
        /// stored variables.
        /// </summary>
        public SyntheticTransaction(SyntheticTransaction copyFrom)
        {
            _dynamicStepOnNewPage = copyFrom._dynamicStepOnNewPage;

            for (int index = copyFrom.CountSteps, copyIndex = 0; copyIndex < index; copyIndex++)
            {
                Add(new SyntheticTransactionStep(copyFrom._listSteps[copyIndex]));
            }
        }

        /// <summary>
        /// When hasFirstItemWithoutComment is false and a previous step is given, the new item is
        /// appended to the end of that previous step. Otherwise it is inserted into the current
        /// step at index, just before the item being processed. Advancing index and countItems
        /// keeps the caller's loop on that same original item: inserting at 2 moves the item to 3,
        /// and index becomes 3.
        /// </summary>
        private static void InjectImplictStepItem(SyntheticTransactionStepItem itemNew, SyntheticTransactionStep stepPrev,
            SyntheticTransactionStep step, bool hasFirstItemWithoutComment, ref int countItems, ref int index)
        {
            if (stepPrev != null && !hasFirstItemWithoutComment)
            {
                itemNew.Step = stepPrev;
                stepPrev.ListItems.Add(itemNew);
            }
            else
            {
                itemNew.Step = step;
                step.ListItems.Insert(index++, itemNew);
                countItems++;
            }
        }

        public override string ToString() => ToString(SyntheticTransactionUtility.StandardizeTransaction);

        public string ToString(bool standardizeAllVerbs)
        {
            StringBuilder builder = new StringBuilder();
            SyntheticTransactionStep step;
            int countSteps = _listSteps.Count;

            // Each step is preceded by a step-number comment counted from 1, and steps are
            // separated by CRLF; an empty transaction gives an empty string.
            for (int stepIndex = 0; stepIndex < countSteps; stepIndex++)
            {
                step = _listSteps[stepIndex];

                if (0 < stepIndex) builder.Append("\r\n");
                builder.Append(SyntheticTransactionUtility.GetCommentStepNumber(stepIndex + 1));
                builder.Append(step.ToString(standardizeAllVerbs));
            }

            return builder.ToString();
        }

        public object Clone() => new SyntheticTransaction(this);

        public string GetStoredGlobalVariable(string key)
        {
            // An absent key gives an empty string, which cannot be mistaken for a stored value
            // because AddStoredGlobalVariable never stores empty values; a null key makes
            // TryGetValue throw ArgumentNullException.
            if (!_dictionaryStoredGlobalVariables.TryGetValue(key, out string result))
                result = string.Empty;

            return result;
        }

        public string GetStoredVariable(string key)
        {
            // Here an absent key and a key stored with an empty value both return an empty string.
            if (!_dictionaryStoredVariables.TryGetValue(key, out string result))
                result = string.Empty;

            return result;
        }

        public void Validate(AvailableMonitorType monitorType)
        {
            // For the Chrome monitor type this first drops single-item steps that only start a new
            // step, which can empty the list or change which step is last.
            RemoveEmptySteps(monitorType);

            SyntheticTransactionStepItem itemFirst;

            if (0 < CountSteps)
            {
                // Trailing steps without a real item either have their comments merged into the
                // step before them or are removed.
                itemFirst = LastStep.FirstItem;

                if (itemFirst == null)
                {
                    AppendTrailingComments();
                }
            }

            // From here the last step, if any, has a non-null FirstItem, because
            // AppendTrailingComments removes every trailing step whose FirstItem is null; the
            // last-step check below relies on this.
            int countSteps = _listSteps.Count;

            if (countSteps == 0)
                throw new SyntheticTransactionException(WinHttpErrorCode.SyntheticTransactionNoSteps,
                    "The transaction contains no valid steps.");

            itemFirst = FirstStep.FirstItem;

            if (itemFirst == null)
            {
                throw new SyntheticTransactionException(WinHttpErrorCode.SyntheticTransactionNoFirstItemInFirstStep,
                    "The first transaction step contains no valid items.");
            }

            if (itemFirst.VerbSelenium != SeleniumVerb.Open)
            {
                throw new SyntheticTransactionException(WinHttpErrorCode.SyntheticTransactionNoFirstItemInFirstStep,
                    "The first transaction step's first item must do an 'open' call.");
            }

            if (countSteps > SyntheticTransactionUtility.MaxSteps)
            {
                throw new SyntheticTransactionException(WinHttpErrorCode.SyntheticTransactionTooManySteps,
                    "Too many transaction steps.");
            }

            itemFirst = LastStep.FirstItem;

            // The monitor type only chooses the error message; every branch throws.
            if (!itemFirst.IsStartOfStep)
            {
                switch (monitorType)
                {
                    case AvailableMonitorType.HttpBrowserRecording:
                        {
                            throw new SyntheticTransactionException(
                                WinHttpErrorCode.SyntheticTransactionNoFirstItemInFirstStep,
                                "The last transaction step's, first item's verb doesn't do an 'open', 'submit', nor a 'clickAndWait'.");
                        }
                    case AvailableMonitorType.BrowserMonitoring:
                    case AvailableMonitorType.PageFunctionMonitoring:
                        {
                            throw new SyntheticTransactionException(
                                WinHttpErrorCode.SyntheticTransactionNoFirstItemInFirstStep, monitorType == AvailableMonitorType.PageFunctionMonitoring
                                ? "The last transaction step's, first item's verb doesn't do an 'open', 'openWhile', nor a 'sendDataAndWait'"
                                : "The last transaction step's, first item's verb doesn't do an 'open' nor an 'openWhile'.");
                        }
                    default:
                        {
                            throw new SyntheticTransactionException(
                                WinHttpErrorCode.SyntheticTransactionNoFirstItemInFirstStep,
                                "The last transaction step's, first item's verb doesn't do an 'open', 'submit', nor a '*AndWait'");
                        }
                }
            }

            bool foundCommentFirst = false;
            SyntheticTransactionStep step;

            for (int stepIndex = 0; stepIndex < countSteps; stepIndex++)
            {
                step = _listSteps[stepIndex];
                // Each step validates itself against the same monitor type, and the first
                // exception ends the loop.
                step.Validate(monitorType);

                // If no step has LogData set, the last step gets it. With three steps and none
                // logging, the third is marked; if the second already logs, nothing changes.
                if (!foundCommentFirst)
                {
                    if (step.LogData)
                        foundCommentFirst = true;
                    else if (stepIndex == countSteps - 1)
                        step.LogData = true;
                }
            }
        }

        public void ApplyImplicitStepItems()
        {
            SyntheticTransactionStep stepPrev = null;
            SyntheticTransactionStep step = null;
            SyntheticTransactionStepItem item;
            SyntheticTransactionStepItem itemPrevPrev = null;
            SyntheticTransactionStepItem itemPrev = null;
            int countSteps = _listSteps.Count;
            int countItems;
            int itemIndex;
            bool hasImplicitStepItem = false;
            bool foundItemWithComment = false;
            string itemFirstParameter;
            int speed = 0;
            SyntheticTransactionStepItem itemSpeedPause = null;

            // Any item already marked implicit anywhere makes the method return without changes.
            for (int stepIndex = 0; stepIndex < countSteps; stepIndex++)
            {
                step = _listSteps[stepIndex];
                countItems = step.CountItems;

                for (itemIndex = 0; itemIndex < countItems; itemIndex++)
                {
                    if (step[itemIndex].IsImplicit)
                    {
                        hasImplicitStepItem = true;
                        break;
                    }
                }
            }

            if (hasImplicitStepItem)
                return;

            // itemPrev and itemPrevPrev hold the last two non-comment items and are not reset
            // between steps. speed and itemSpeedPause also carry over from one step to the next.
            for (int stepIndex = 0; stepIndex < countSteps; stepIndex++)
            {
                stepPrev = step;
                step = _listSteps[stepIndex];
                countItems = step.CountItems;
                foundItemWithComment = false;

                for (itemIndex = 0; itemIndex < countItems; itemIndex++)
                {
                    item = step[itemIndex];

                    if (item.Verb != SyntheticTransactionVerb.Comment)
                    {
                        // Only XPath-located items that are not assert, verify or wait items and
                        // follow some earlier non-comment item are considered here.
                        if (item.HasXPathLocator && itemPrev != null && !item.IsAssertVerifyOrWait)
                        {
                            itemFirstParameter = item.FirstParameter;
                            
                            // Injection is skipped only when the previous item is
                            // waitForElementPresent on the same first parameter and, for items
                            // with a secondary XPath locator, the item before that also has that
                            // first parameter. Example: waitForElementPresent //a then click //a
                            // injects nothing; click //a then type //b injects an item ahead of
                            // type //b.
                            if (itemPrev.VerbSelenium != SeleniumVerb.WaitForElementPresent ||
                                !string.Equals(itemPrev.FirstParameter, itemFirstParameter, StringComparison.Ordinal) ||
                                (item.HasXPathLocatorSecondary && (
                                    itemPrevPrev == null || !string.Equals(itemPrevPrev.FirstParameter,
                                        itemFirstParameter, StringComparison.Ordinal))))
                            {
                                // An active speed pause is injected first, so it lands before the
                                // injected item.
                                if (itemSpeedPause != null)
                                {
                                    InjectImplictStepItem(new SyntheticTransactionStepItem(itemSpeedPause), stepPrev, step,
                                        foundItemWithComment, ref countItems, ref itemIndex);
                                }
                                
                                InjectImplictStepItem(new SyntheticTransactionStepItem(item, true, false), stepPrev, step,
                                    foundItemWithComment, ref countItems, ref itemIndex);
                            }
                        } else if (item.VerbSelenium == SeleniumVerb.SetSpeed)
                        {
                            // A non-numeric parameter leaves speed at 0, because TryParse sets its
                            // out value to 0 on failure, and that clears the pause below; a parsed
                            // value goes through the speed limits.
                            if (int.TryParse(item.FirstParameter, out speed))
                                speed = SyntheticTransactionUtility.ParameterSpeedMSecLimits.Validate(speed);

                            if (0 < speed)
                            {
                                itemSpeedPause = new SyntheticTransactionStepItem(SeleniumVerb.Pause, false);
                                itemSpeedPause.IsImplicit = true;
                                itemSpeedPause.Add(speed.ToString(CultureInfo.InvariantCulture));
                            }
                            else
                            {
                                itemSpeedPause = null;
                            }
                            
                        } else if (itemSpeedPause != null && item.VerbSelenium != SeleniumVerb.Pause) {
                            // Every other non-comment item except an explicit pause gets a copy of
                            // the active speed pause before it.
                            InjectImplictStepItem(new SyntheticTransactionStepItem(itemSpeedPause), stepPrev, step, foundItemWithComment, ref countItems, ref itemIndex);
                        }

                        // From a step's first non-comment item onward, injections go into the
                        // current step instead of the previous one.
                        if (!foundItemWithComment) foundItemWithComment = true;

                        itemPrevPrev = itemPrev;
                        itemPrev = item;
                    }
                }
            }
        }

        public void Clear()
        {
            // The current step index and DynamicStepOnNewPage are left unchanged.
            _listSteps.Clear();
            _dictionaryStoredGlobalVariables.Clear();
            _dictionaryStoredVariables.Clear();
        }

        public void Add(SyntheticTransactionStep step)
        {
            if (step == null) throw new ArgumentNullException(nameof(step));

            // A null step throws before anything changes; otherwise the step is linked both ways
            // with the current last step.
            if (0 < _listSteps.Count) {
                var stepPrev = _listSteps[_listSteps.Count - 1];

                stepPrev.StepNext = step;
                step.StepPrevious = stepPrev;
            }

            step.Transaction = this;
            _listSteps.Add(step);
        }

        public void ConvertToSelenium()
        {
            for(int index = _listSteps.Count, copyIndex = 0; copyIndex < index; copyIndex++)
            {
                _listSteps[copyIndex].ConvertToSelenium();
            }
        }

        public void AppendTrailingComments()
        {
            if (CountSteps == 0)
                return;

            // Each pass handles the current last step. If it holds only comments and is not the
            // only step, its items are appended to the step before it, and then it is removed in
            // either case. Example: with steps A, B and C where B and C hold only comments, C's
            // comments move into B, then B's items move into A, and only A remains.
            while (0 < CountSteps && _listSteps[CountSteps - 1].FirstItem == null)
            {
                if (_listSteps[CountSteps - 1].ContainsOnlyComments && _listSteps.Count > 1)
                {
                    foreach(var stepItem in LastStep.ListItems)
                    {
                        _listSteps[_listSteps.Count - 2].Add(stepItem);
                    }
                }

                _listSteps.RemoveAt(_listSteps.Count - 1);
            }
        }

        public void AddStoredGlobalVariable(string key, string value)
        {
            key = (key ?? string.Empty).Trim();
            value = (value ?? string.Empty).Trim();

            // Both the trimmed key and the trimmed value must be non-empty; an existing key is
            // overwritten.
            if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(value))
                _dictionaryStoredGlobalVariables[key] = value;
        }

        public void AddStoredVariable(string key, string value)
        {
            key = (key ?? string.Empty).Trim();
            value = (value ?? string.Empty).Trim();

            // Unlike the global variant, an empty value is stored; only the trimmed key must be
            // non-empty.
            if (!string.IsNullOrEmpty(key))
                _dictionaryStoredVariables[key] = value;
        }

        /// <summary>
        /// Returns false for a null key or an empty dictionary without calling Remove; the key is
        /// not trimmed, so it must match the trimmed key used when adding.
        /// </summary>
        public bool RemoveStoredGlobalVariable(string key) => key != null && 0 < _dictionaryStoredGlobalVariables.Count && _dictionaryStoredGlobalVariables.Remove(key);

        public bool RemoveStoredVariable(string key) => key != null && 0 < _dictionaryStoredVariables.Count && _dictionaryStoredVariables.Remove(key);

        public void RemoveEmptySteps(AvailableMonitorType monitorType)
        {
            // Only the Chrome monitor type removes anything; for other types the list is
            // unchanged.
            if (monitorType == AvailableMonitorType.Chrome)
                _listSteps.RemoveAll(x => x.CountItems == 1 && x.LastItem.IsStartNewStep);
        }
    }

}
