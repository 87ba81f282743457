using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Serialization;
using MivoRia.Common.Data;
using MivoRia.Common.Interfaces;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.Synthetic.Transaction
{
    /// <summary>
    /// Synthetic Transaction definition
    /// </summary>
    [DataContract]
    public class SyntheticTransaction : ICloneable
    {
        private List<SyntheticTransactionStep> _listSteps = new List<SyntheticTransactionStep>();
        private Dictionary<string, string> _dictionaryStoredGlobalVariables = new Dictionary<string, string>();
        private Dictionary<string, string> _dictionaryStoredVariables = new Dictionary<string, string>();
        private bool _dynamicStepOnNewPage;
        private int _currentStepIndex;

        /// <summary>
        /// How many global variables currently exist
        /// </summary>
        public int CountGlobalVariables
        {
            get { return _dictionaryStoredGlobalVariables.Count; }
        }

        /// <summary>
        /// How many steps currently exist
        /// </summary>
        public int CountSteps
        {
            get { return _listSteps.Count; }
        }

        /// <summary>
        /// Get the current step the transaction is at.
        /// </summary>
        public SyntheticTransactionStep CurrentStep
        {
            get
            {
                SyntheticTransactionStep result = null;

                // This returns null when the index is past the end, which is the same condition
                // that makes IsTransactionComplete true.
                if (_currentStepIndex >= 0 && _currentStepIndex < _listSteps.Count)
                {
                    result = _listSteps[_currentStepIndex];
                }

                return result;
            }
        }

        /// <summary>
        /// Whether or not the transaction will dynamically create a step on a new page or not.
        /// </summary>
        public bool DynamicStepOnNewPage
        {
            get { return _dynamicStepOnNewPage; }
            set { _dynamicStepOnNewPage = value; }
        }

        /// <summary>
        /// Get the next step the transaction is at.
        /// </summary>
        public SyntheticTransactionStep NextStep
        {
            get
            {
                SyntheticTransactionStep result = null;

                // The index can point at the last step, and then the next index is out of range
                // and null is returned.
                if (_currentStepIndex >= 0 && _currentStepIndex + 1 < _listSteps.Count)
                {
                    result = _listSteps[_currentStepIndex + 1];
                }

                return result;
            }
        }

        /// <summary>
        /// Get the current transaction step item.
        /// </summary>
        public SyntheticTransactionStepItem CurrentStepItem
        {
            get
            {
                SyntheticTransactionStepItem result = null;

                SyntheticTransactionStep step = CurrentStep;
                if (step != null)
                {
                    result = step.CurrentItem;
                }

                return result;
            }
        }

        /// <summary>
        /// Get/set the current index of the current transaction step.
        /// </summary>
        public int CurrentStepIndex
        {
            get { return _currentStepIndex; }
            set { _currentStepIndex = value; }
        }

        /// <summary>
        /// Gets the currently stored global dictionary (name and value)
        /// </summary>
        public Dictionary<string, string> DictionaryGlobalVariables
        {
            get { return _dictionaryStoredGlobalVariables; }
        }

        /// <summary>
        /// Get the first step item in the transaction
        /// </summary>
        public SyntheticTransactionStep FirstStep
        {
            get
            {
                if (0 >= _listSteps.Count) return null;

                return _listSteps[0];
            }
        }

        /// <summary>
        /// Whether or not the entire transaction has any logable steps.
        /// </summary>
        public bool HasAnyLogableSteps
        {
            get
            {
                int countSteps = _listSteps.Count;
                // An empty transaction reports false without scanning.
                bool result = (0 < countSteps);

                if (result)
                {
                    result = false;
                    for (int i = 0; i < countSteps; i++)
                    {
                        if (_listSteps[i].LogData)
                        {
                            result = true;
                            break;
                        }
                    }
                }

                return result;
            }
        }
        
        /// <summary>
        /// Whether or not any of the <see cref="MivoRia.Hawk.Common.Synthetic.Transaction.SyntheticTransactionStep"/>'s have a dynamic macro usage.
        /// </summary>
        public bool HasDynamicMacroUsage
        {
            get
            {
                bool result = false;

                foreach (SyntheticTransactionStep step in _listSteps)
                {
                    // The loop stops at the first step that reports dynamic macro usage, so an
                    // empty list gives false.
                    result = step.HasDynamicMacroUsage;
                    if (result) break;
                }

                return result;
            }
        }

        /// <summary>
        /// Get the last step item in the transaction
        /// </summary>
        public SyntheticTransactionStep LastStep
        {
            get
            {
                if (0 >= _listSteps.Count) return null;

                return _listSteps[_listSteps.Count - 1];
            }
        }

        /// <summary>
        /// Get/Set the list of steps to use for this transaction
        /// </summary>
        [DataMember]
        public IList<SyntheticTransactionStep> ListSteps
        {
            get { return _listSteps; }

            // The setter ignores the value once the list exists. Callers must fill the list
            // returned by the getter, so an existing list instance is never replaced; only an
            // instance created without its initializers takes a copy of the value.
            set
            {
                if (_listSteps == null)
                {
                    _listSteps = value != null ? new List<SyntheticTransactionStep>(value) : new List<SyntheticTransactionStep>();
                }
            }
        }

        /// <summary>
        /// Whether or not the transaction is done executing all of its steps.
        /// </summary>
        public bool IsTransactionComplete
        {
            // An index equal to the step count means every step has run. An empty transaction
            // counts as complete at index 0.
            get { return _currentStepIndex >= _listSteps.Count; }
        }

        /// <summary>
        /// Whether or not the transaction is done executing after the current step is complete.
        /// </summary>
        public bool IsTransactionCompleteAfterCurrentStep
        {
            // This is true while the last step is running. For 3 steps, an index of 2 gives 3 >=
            // 3.
            get { return (_currentStepIndex + 1) >= _listSteps.Count; }
        }

        /// <summary>
        /// Initializes a new instance of the SyntheticTransaction class
        /// </summary>
        public SyntheticTransaction()
        {
        }

        /// <summary>
        /// Initializes a new instance of the SyntheticTransaction class
        /// </summary>
        /// <param name="copyFrom"></param>
        public SyntheticTransaction(SyntheticTransaction copyFrom)
        {
            // Each step is copied through its copy constructor and then added with Add, which
            // rewires the previous and next links and the owner to this copy. The stored variables
            // are not copied.
            _dynamicStepOnNewPage = copyFrom._dynamicStepOnNewPage;
            int countSteps = copyFrom.CountSteps;
            for (int i = 0; i < countSteps; i++)
            {
                Add(new SyntheticTransactionStep(copyFrom._listSteps[i]));
            }
        }

        /// <summary>
        /// Used inside of ApplyImplicitStepItems() to inject step items.
        /// </summary>
        private static void InjectImplictStepItem(SyntheticTransactionStepItem itemNew, SyntheticTransactionStep stepPrev, SyntheticTransactionStep step, bool hasFirstItemWithoutComment, ref int countItems, ref int index)
        {
            // If a step before this one exists and no non-comment item has been seen yet in the
            // current step, the item is appended to the end of the previous step. Otherwise it is
            // inserted before the current item.
            if (stepPrev != null && !hasFirstItemWithoutComment)
            {
                itemNew.Step = stepPrev;
                stepPrev.ListItems.Add(itemNew);
            }
            else
            {
                itemNew.Step = step;
                // Incrementing index and countItems keeps the caller's loop on the same original
                // item, because the insert shifts it one place to the right.
                step.ListItems.Insert(index++, itemNew);
                countItems += 1;
            }
        }

        /// <summary>
        /// To the actual Selenium syntax.
        /// </summary>
        public override string ToString()
        {
            return ToString(SyntheticTransactionUtility.StandardizeTransaction);
        }

        /// <summary>
        /// To the actual Selenium syntax.
        /// </summary>
        public string ToString(bool standardizeAllVerbs)
        {
            StringBuilder b = new StringBuilder();
            SyntheticTransactionStep step;
            int countSteps = _listSteps.Count;
            for (int i = 0; i < countSteps; i++)
            {
                step = _listSteps[i];

                // Steps are separated by CRLF, and each step is prefixed with its 1-based step
                // number comment.
                if (0 < i) b.Append("\r\n");
                b.Append(SyntheticTransactionUtility.GetCommentStepNumber(i + 1));
                b.Append(step.ToString(standardizeAllVerbs));
            }

            return b.ToString();
        }

        #region ICloneable Members

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        /// <filterpriority>2</filterpriority>
        public object Clone()
        {
            return new SyntheticTransaction(this);
        }

        #endregion

        /// <summary>
        /// Gets a global variable from the transaction.
        /// </summary>
        public string GetStoredGlobalVariable(string key)
        {
            string result;

            if (!_dictionaryStoredGlobalVariables.TryGetValue(key, out result))
            {
                // A missing key gives an empty string, never null, so callers cannot tell a
                // missing key from a stored empty value.
                result = string.Empty;
            }

            return result;
        }

        /// <summary>
        /// Gets a variable from the transaction.
        /// </summary>
        public string GetStoredVariable(string key)
        {
            string result;

            if (!_dictionaryStoredVariables.TryGetValue(key, out result))
            {
                result = String.Empty;
            }

            return result;
        }

        /// <summary>
        /// Validate the transaction.
        /// </summary>
        public void Validate(AvailableMonitorType monitorType)
        {
            // Empty steps are removed first, and only for DataTransaction monitors, so the checks
            // below see the pruned list.
            RemoveEmptySteps(monitorType);

            if (0 < this.CountSteps)
            {
                // Trailing steps with no first item are folded into the step before them when they
                // hold only comments, or dropped.
                SyntheticTransactionStepItem itemFirst = this.LastStep.FirstItem;
                if (itemFirst == null)
                {
                    this.AppendTrailingComments();
                }
            }

            int countSteps = _listSteps.Count;
            // The removals above can leave no steps at all, so the count is taken again here
            // before the emptiness check.
            if (countSteps == 0) 
                throw new SyntheticTransactionException(WinHttpErrorCode.TransactionIsMissingSteps, "The transaction contains no valid steps.");

            SyntheticTransactionStepItem item = FirstStep.FirstItem;
            if (item == null)
                throw new SyntheticTransactionException(WinHttpErrorCode.TransactionFirstStepIsMissingVerbs, "The first transaction step contains no valid items.");

            // The first item of a valid transaction must always be an open call.
            if (item.VerbSelenium != SeleniumVerb.Open)
                throw new SyntheticTransactionException(WinHttpErrorCode.TransactionFirstStepIsMissingVerbs, "The first transaction step's first item must do an 'open' call.");

            if (countSteps > SyntheticTransactionUtility.MaxSteps)
                throw new SyntheticTransactionException(WinHttpErrorCode.TransactionHasTooManySteps, "Too many transaction steps.");

            // The last step's first item is not null here, because the pruning above removed or
            // merged any last step without one.
            item = LastStep.FirstItem;
            if (item.IsStartOfStep == false)
            {
                switch (monitorType)
                {
                    case AvailableMonitorType.SyntheticTransaction:
                        throw new SyntheticTransactionException(WinHttpErrorCode.TransactionFirstStepIsMissingVerbs, "The last transaction step's, first item's verb doesn't do an 'open', 'submit', nor a 'clickAndWait'.");

                    case AvailableMonitorType.Streaming:
                    case AvailableMonitorType.WebSocket:
                        // Streaming and WebSocket share one case, and only the message differs
                        // between them.
                        string message = monitorType != AvailableMonitorType.WebSocket
                            ? "The last transaction step's, first item's verb doesn't do an 'open' nor an 'openWhile'."
                            : "The last transaction step's, first item's verb doesn't do an 'open', 'openWhile', nor a 'sendDataAndWait'";
                        throw new SyntheticTransactionException(WinHttpErrorCode.TransactionFirstStepIsMissingVerbs, message);

                    default:
                        throw new SyntheticTransactionException(WinHttpErrorCode.TransactionFirstStepIsMissingVerbs, "The last transaction step's, first item's verb doesn't do an 'open', 'submit', nor a '*AndWait'");
                }
            }

            bool foundLogableStepSoFar = false;

            SyntheticTransactionStep step;
            for (int i = 0; i < countSteps; i++)
            {
                step = _listSteps[i];
                step.Validate(monitorType);

                // If no step before the last one logs data, the last step is forced to log, so a
                // valid transaction always logs at least one step.
                if (!foundLogableStepSoFar)
                {
                    if (step.LogData == true)
                    {
                        foundLogableStepSoFar = true;
                    }
                    else if (i == (countSteps - 1))
                    {
                        step.LogData = true;
                    }
                }
            }
        }

        /// <summary>
        /// Injects the implicit step items (waits for XPath located elements and pauses from setSpeed) into the steps,
        /// unless the transaction already holds implicit step items.
        /// </summary>
        public void ApplyImplicitStepItems()
        {
            SyntheticTransactionStep step = null;
            SyntheticTransactionStep stepPrev;
            SyntheticTransactionStepItem itemStep;
            SyntheticTransactionStepItem itemPrev = null;
            SyntheticTransactionStepItem itemPrev2 = null;

            int countSteps = _listSteps.Count;
            int countItems;
            bool hasImplicitStepItems = false;
            bool hasFirstItemWithoutComment = false;
            string parameterXPath;
            int speedPauseMSec = 0;
            //the Pause reference to add to all of the steps by default.
            SyntheticTransactionStepItem itemPauseToApply = null; 

            //determine if there are any implicit step items. If there are, then all steps are implicit
            for (int i = 0; i < countSteps; i++)
            {
                step = _listSteps[i];
                countItems = step.CountItems;
                for (int j = 0; j < countItems; j++)
                {
                    itemStep = step[j];
                    if (itemStep.IsImplicit)
                    {
                        hasImplicitStepItems = true;
                        break;
                    }
                }
            }

            // The injection runs only once. A transaction that already holds implicit items is
            // left unchanged, so calling this twice does not add duplicates.
            if (!hasImplicitStepItems)
            {
                //apply the step items, looping over all of the steps and step items.
                for (int i = 0; i < countSteps; i++)
                {
                    // step still holds the previous iteration's step here, and after the first
                    // loop it holds the last step, not null. For i equal to 0 this makes stepPrev
                    // the last step.
                    stepPrev = step;
                    step = _listSteps[i];
                    countItems = step.CountItems;
                    hasFirstItemWithoutComment = false;
                    for (int j = 0; j < countItems; j++)
                    {
                        itemStep = step[j];
                        // Comment items are skipped and do not become itemPrev, so a wait placed
                        // just before a comment still counts as the previous item.
                        if (itemStep.Verb == SyntheticTransactionVerb.Comment) 
                            continue;

                        if (itemStep.HasXPathLocator && itemPrev != null && !itemStep.IsAssertVerifyOrWait)
                        {
                            parameterXPath = itemStep.FirstParameter;
                            // A new wait is injected unless the previous item is already a
                            // WaitForElementPresent on the same XPath. When there is a secondary
                            // locator, the item before that must also target the same XPath.
                            if (itemPrev.VerbSelenium != SeleniumVerb.WaitForElementPresent
                                || !string.Equals(itemPrev.FirstParameter, parameterXPath, StringComparison.Ordinal)
                                || (itemStep.HasXPathLocatorSecondary && (itemPrev2 == null || !string.Equals(itemPrev2.FirstParameter, parameterXPath, StringComparison.Ordinal)))
                                )
                            {
                                //add in the global pause (if any)
                                if (itemPauseToApply != null)
                                {
                                    InjectImplictStepItem(new SyntheticTransactionStepItem(itemPauseToApply), stepPrev, step, hasFirstItemWithoutComment, ref countItems, ref j);
                                }
                                
                                //inject the implicit WaitForElementPresent step item.
                                InjectImplictStepItem(new SyntheticTransactionStepItem(itemStep, true, false), stepPrev, step, hasFirstItemWithoutComment, ref countItems, ref j);
                            }
                        }
                        else if (itemStep.VerbSelenium == SeleniumVerb.SetSpeed)
                        {
                            // If the parameter does not parse, TryParse sets the value to 0, and
                            // this clears any active speed pause.
                            if (int.TryParse(itemStep.FirstParameter, out speedPauseMSec))
                            {
                                speedPauseMSec = SyntheticTransactionUtility.ParameterSpeedMSecLimits.Validate(speedPauseMSec);
                            }
                            // A setSpeed of 0 or less turns the pause injection off for all the
                            // items after it.
                            if (speedPauseMSec > 0)
                            {
                                //always add a new static Pause since we don't know what the previous one was (if there even was one)
                                itemPauseToApply = new SyntheticTransactionStepItem(SeleniumVerb.Pause, false);
                                itemPauseToApply.IsImplicit = true;
                                itemPauseToApply.Add(speedPauseMSec.ToString(CultureInfo.InvariantCulture));
                            }
                            else
                            {
                                itemPauseToApply = null;
                            }
                        }
                        else if (itemPauseToApply != null && itemStep.VerbSelenium != SeleniumVerb.Pause)
                        {
                            // The speed pause is added before each later non-pause item, and this
                            // carries across step boundaries.
                            InjectImplictStepItem(new SyntheticTransactionStepItem(itemPauseToApply), stepPrev, step, hasFirstItemWithoutComment, ref countItems, ref j);
                        }

                        if (!hasFirstItemWithoutComment)
                        {
                            hasFirstItemWithoutComment = true;
                        }

                        itemPrev2 = itemPrev;
                        itemPrev = itemStep;
                    }
                }
            }
        }

        /// <summary>
        /// Clear everything out of the transaction.
        /// </summary>
        public void Clear()
        {
            _listSteps.Clear();
            _dictionaryStoredGlobalVariables.Clear();
            _dictionaryStoredVariables.Clear();
        }

        /// <summary>
        /// Add a step.
        /// </summary>
        /// <remarks>
        /// Reminder, upate the ToString() if there's any additional properties that need to be serialized.
        /// </remarks>
        /// <param name="step">Can't be null.</param>
        public void Add(SyntheticTransactionStep step)
        {
            if (step == null) throw new ArgumentNullException("step");

            if (0 < _listSteps.Count)
            {
                SyntheticTransactionStep stepPrevious = _listSteps[_listSteps.Count - 1];
                // The links are set up here so that each step knows its neighbours and its owning
                // transaction.
                stepPrevious.StepNext = step;
                step.StepPrevious = stepPrevious;
            }

            step.Transaction = this;
            _listSteps.Add(step);
        }

        /// <summary>
        /// Convert all of the steps in this transaction to real Selenium verbs.
        /// </summary>
        public void ConvertToSelenium()
        {
            int countSteps = _listSteps.Count;
            for (int i = 0; i < countSteps; i++)
            {
                _listSteps[i].ConvertToSelenium();
            }
        }

        /// <summary>
        /// Add the comments that are after the last UI step in to the previous step.
        /// </summary>
        /// <remarks>
        /// This is required in the case where a user adds a command after a clickAndWait is used on a transaction.
        /// </remarks>
        public void AppendTrailingComments()
        {
            if (0 == this.CountSteps) return;

            // Trailing steps with no first item are removed repeatedly. Their comments move into
            // the step before them only when that step exists, and otherwise the comments are
            // dropped.
            while (0 < this.CountSteps && _listSteps[this.CountSteps - 1].FirstItem == null)
            {
                if (_listSteps[this.CountSteps - 1].ContainsOnlyComments && _listSteps.Count > 1)
                {
                    //last (final) step only containers comments (so append those to the end of the 2nd to last step)
                    foreach (SyntheticTransactionStepItem item in this.LastStep.ListItems)
                    {
                        _listSteps[_listSteps.Count - 2].Add(item);
                    }
                }
                _listSteps.RemoveAt(_listSteps.Count - 1);
            }
        }

        /// <summary>
        /// Stores a global variable (if both the key and value are not empty).
        /// </summary>
        public void AddStoredGlobalVariable(string key, string value)
        {
            key = (key ?? string.Empty).Trim();
            value = (value ?? string.Empty).Trim();

            // A key or value that is empty after trimming is ignored, so a global variable always
            // has a non-empty value.
            if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(value))
            {
                _dictionaryStoredGlobalVariables[key] = value;
            }
        }

        /// <summary>
        /// Stores a transaction wide variable.
        /// </summary>
        public void AddStoredVariable(string key, string value)
        {
            key = (key ?? string.Empty).Trim();
            value = (value ?? string.Empty).Trim();

            // Unlike global variables, an empty value is stored here and overwrites any existing
            // value for the key.
            if (!string.IsNullOrEmpty(key))
            {
                _dictionaryStoredVariables[key] = value;
            }
        }

        /// <summary>
        /// Remove a global variable.
        /// </summary>
        /// <param name="key">Can't be null.</param>
        public bool RemoveStoredGlobalVariable(string key)
        {
            if (key == null)
                return false;

            if (0 >= _dictionaryStoredGlobalVariables.Count)
                return false;

            return _dictionaryStoredGlobalVariables.Remove(key);
        }

        /// <summary>
        /// Remove a variable.
        /// </summary>
        /// <param name="key">Can't be null.</param>
        public bool RemoveStoredVariable(string key)
        {
            if (key == null)
                return false;

            if (0 >= _dictionaryStoredVariables.Count)
                return false;

            return _dictionaryStoredVariables.Remove(key);
        }

        /// <summary>
        /// Removes any steps in the transaction that do not have any verbs.
        /// </summary>
        /// <param name="monitorType"></param>
        public void RemoveEmptySteps(AvailableMonitorType monitorType)
        {
            if (monitorType != AvailableMonitorType.DataTransaction)
                return;

            // This removes steps whose only item starts a new step.
            _listSteps.RemoveAll(x => (x.CountItems == 1 && x.LastItem.IsStartNewStep));
        }
    }
}
