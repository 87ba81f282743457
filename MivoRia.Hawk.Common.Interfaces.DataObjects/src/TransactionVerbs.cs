/*
 * Decides which transaction verbs each test type may use and supplies the parameter signature text
 * for each verb. All state is static and built once by field initializers: two private
 * allow-lists, one for API tests and one for WebSocket tests, and the public MethodSignatures
 * table. IsAvailableForTestType is the only reader of the allow-lists and checks key presence
 * only, while Transaction tests accept any verb. Every verb in either allow-list also has a
 * MethodSignatures entry, so a verb found allowed for API or WebSocket tests can be looked up
 * there without a missing-key error.
 */
using System;
using System.Collections.Generic;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
   /// <summary>
   /// Static class with no instances, so every caller reads the same dictionaries. Field
   /// initializers run in textual order the first time the class is used, but the signature strings
   /// draw only on the ParameterSeparator constant, which the compiler substitutes directly, so
   /// moving the fields around changes no value. An exception thrown while building any of the
   /// tables would surface as a TypeInitializationException on every later use of the class.
   /// </summary>
   public static class TransactionVerbs
   {
      /// <summary>
      /// Same characters as the reserved keyword delimiters in TestDataWebhookUtility, but declared
      /// separately, so changing one set leaves the other as it is. Because these are const,
      /// assemblies compiled against them copy the values in and see a change only after they are
      /// rebuilt.
      /// </summary>
      public const string ParameterPrefix   = "(";
      /// <summary>
      /// Every multi-parameter signature in MethodSignatures is joined with this separator; for
      /// example the ClickAt entry becomes locator,coordString and OpenWhile becomes
      /// url,macros;url,macros,method. Changing it rewrites all those strings at once, but not the
      /// semicolons inside the entries, which are literal text.
      /// </summary>
      public const string ParameterSeparator= ",";
      public const string ParameterSuffix   = ")";

      /// <summary>
      /// Allow-list for API tests: a verb is permitted exactly when it is a key here, 25 keys in
      /// all. IsAvailableForTestType calls ContainsKey only, so the bool values are never read and
      /// setting one to false would not block a verb; removing the key does. Entries use indexer
      /// initializers, so a repeated key silently overwrites the earlier one instead of throwing as
      /// Add would. Compared with the WebSocket list, this one adds the HTML source and HTTP
      /// response code and header checks plus SetNavigatePostData, and lacks AssertData and the
      /// three Send verbs.
      /// </summary>
      private static IDictionary<AvailableTransactionVerb, bool> _availableApiVerbs = new Dictionary<AvailableTransactionVerb, bool>
      {
         [AvailableTransactionVerb.Assert]                        = true,
         [AvailableTransactionVerb.AssertHtmlSource]              = true,
         [AvailableTransactionVerb.AssertHttpResponseCode]        = true,
         [AvailableTransactionVerb.AssertHttpResponseHeader]      = true,
         [AvailableTransactionVerb.AssertNotHtmlSource]           = true,
         [AvailableTransactionVerb.AssertNotHttpResponseCode]     = true,
         [AvailableTransactionVerb.AssertNotHttpResponseHeader]   = true,
         [AvailableTransactionVerb.Open]                          = true,
         [AvailableTransactionVerb.OpenWhile]                     = true,
         [AvailableTransactionVerb.Pause]                         = true,
         [AvailableTransactionVerb.SetHeader]                     = true,
         [AvailableTransactionVerb.SetHeaderAll]                  = true,
         [AvailableTransactionVerb.SetIndicator]                  = true,
         [AvailableTransactionVerb.SetNavigatePostData]           = true,
         [AvailableTransactionVerb.SetStepName]                   = true,
         [AvailableTransactionVerb.SetTracepoint]                 = true,
         [AvailableTransactionVerb.StoreGlobalVariable]           = true,
         [AvailableTransactionVerb.StoreVariable]                 = true,
         [AvailableTransactionVerb.Verify]                        = true,
         [AvailableTransactionVerb.VerifyHtmlSource]              = true,
         [AvailableTransactionVerb.VerifyHttpResponseCode]        = true,
         [AvailableTransactionVerb.VerifyHttpResponseHeader]      = true,
         [AvailableTransactionVerb.VerifyNotHtmlSource]           = true,
         [AvailableTransactionVerb.VerifyNotHttpResponseCode]     = true,
         [AvailableTransactionVerb.VerifyNotHttpResponseHeader]   = true,
      };

      /// <summary>
      /// Allow-list for WebSocket tests, 16 keys, read the same way as the API list: presence
      /// counts and the values are ignored, and a repeated key would overwrite rather than throw.
      /// Twelve verbs appear in both lists, namely Assert, Verify, Open, OpenWhile, Pause,
      /// SetHeader, SetHeaderAll, SetIndicator, SetStepName, SetTracepoint and both variable
      /// stores; only this list holds AssertData, SendPing, SendData and SendDataAndWait. So
      /// IsAvailableForTestType(SendPing, Api) is false while IsAvailableForTestType(SendPing,
      /// WebSocket) is true.
      /// </summary>
      private static IDictionary<AvailableTransactionVerb, bool> _availableWebSocketVerbs = new Dictionary<AvailableTransactionVerb, bool>
      {
         [AvailableTransactionVerb.Assert]         = true,
         [AvailableTransactionVerb.AssertData]     = true,
         [AvailableTransactionVerb.Open]           = true,
         [AvailableTransactionVerb.OpenWhile]      = true,
         [AvailableTransactionVerb.Pause]          = true,
         [AvailableTransactionVerb.SetHeader]      = true,
         [AvailableTransactionVerb.SetHeaderAll]   = true,
         [AvailableTransactionVerb.SetIndicator]   = true,
         [AvailableTransactionVerb.SetStepName]    = true,
         [AvailableTransactionVerb.SetTracepoint]     = true,
         [AvailableTransactionVerb.SendPing]       = true,
         [AvailableTransactionVerb.SendData]       = true,
         [AvailableTransactionVerb.SendDataAndWait]= true,
         [AvailableTransactionVerb.StoreGlobalVariable] = true,
         [AvailableTransactionVerb.StoreVariable]  = true,
         [AvailableTransactionVerb.Verify]         = true,
         
      };

      /// <summary>
      /// Parameter signature text per verb. Names are joined with ParameterSeparator, and an empty
      /// string means the verb takes none, as for Comment or StartNewStep. A semicolon separates
      /// alternative forms: pattern;pattern,waitTime lists a one-name and a two-name form,
      /// SendPing's leading semicolon in ;waitTime makes the first form empty, and StopTest's
      /// ;boolean;macros splits into an empty form, boolean and macros. In SetIndicator and
      /// SetTracepoint the doubled braces are interpolation escapes, so the stored text is
      /// token,"${extract or var} macro" with literal quotes. Entries written with $ but no holes
      /// are plain strings.
      /// </summary>
      public static IDictionary<AvailableTransactionVerb, string> MethodSignatures = new Dictionary<AvailableTransactionVerb, string>
      {
         [AvailableTransactionVerb.AddScript]                     = $"scriptContent{ParameterSeparator}scriptTagId",
         [AvailableTransactionVerb.AddSelection]                  = $"locator{ParameterSeparator}optionLocator",
         [AvailableTransactionVerb.AltKeyDown]                    = "",
         [AvailableTransactionVerb.AltKeyUp]                      = "",
         [AvailableTransactionVerb.Assert]                        = "extraction",
         [AvailableTransactionVerb.AssertData]                    = $"pattern;pattern{ParameterSeparator}format",
         [AvailableTransactionVerb.AssertBodyText]                = "pattern",
         [AvailableTransactionVerb.AssertChecked]                 = "locator",
         [AvailableTransactionVerb.AssertElementNotPresent]       = "locator",
         [AvailableTransactionVerb.AssertElementPresent]          = "locator",
         [AvailableTransactionVerb.AssertHtmlSource]              = "pattern",
         [AvailableTransactionVerb.AssertHttpResponseCode]        = "pattern",
         [AvailableTransactionVerb.AssertHttpResponseHeader]      = $"responseHeaderKey{ParameterSeparator}pattern",
         [AvailableTransactionVerb.AssertLocation]                = "pattern",
         [AvailableTransactionVerb.AssertNotBodyText]             = "pattern",
         [AvailableTransactionVerb.AssertNotChecked]              = "locator",
         [AvailableTransactionVerb.AssertNotHtmlSource]           = "pattern",
         [AvailableTransactionVerb.AssertNotHttpResponseCode]     = "pattern",
         [AvailableTransactionVerb.AssertNotHttpResponseHeader]   = $"responseHeaderKey{ParameterSeparator}pattern",
         [AvailableTransactionVerb.AssertNotLocation]             = "pattern",
         [AvailableTransactionVerb.AssertNotSelectedId]           = $"selectLocator{ParameterSeparator}pattern",
         [AvailableTransactionVerb.AssertNotSelectedIndex]        = $"selectLocator{ParameterSeparator}pattern",
         [AvailableTransactionVerb.AssertNotSelectedLabel]        = $"selectLocator{ParameterSeparator}pattern",
         [AvailableTransactionVerb.AssertNotSelectedValue]        = $"selectLocator{ParameterSeparator}pattern",
         [AvailableTransactionVerb.AssertNotText]                 = $"locator{ParameterSeparator}pattern",
         [AvailableTransactionVerb.AssertNotTitle]                = "pattern",
         [AvailableTransactionVerb.AssertNotValue]                = $"locator{ParameterSeparator}pattern",
         [AvailableTransactionVerb.AssertNotVisible]              = "locator",
         [AvailableTransactionVerb.AssertSelectedId]              = $"selectLocator{ParameterSeparator}pattern",
         [AvailableTransactionVerb.AssertSelectedIndex]           = $"selectLocator{ParameterSeparator}pattern",
         [AvailableTransactionVerb.AssertSelectedLabel]           = $"selectLocator{ParameterSeparator}pattern",
         [AvailableTransactionVerb.AssertSelectedValue]           = $"selectLocator{ParameterSeparator}pattern",
         [AvailableTransactionVerb.AssertText]                    = $"locator{ParameterSeparator}pattern",
         [AvailableTransactionVerb.AssertTextNotPresent]          = "pattern",
         [AvailableTransactionVerb.AssertTextPresent]             = "pattern",
         [AvailableTransactionVerb.AssertTitle]                   = "pattern",
         [AvailableTransactionVerb.AssertValue]                   = $"locator{ParameterSeparator}pattern",
         [AvailableTransactionVerb.AssertVisible]                 = "locator",
         [AvailableTransactionVerb.Check]                         = "locator",
         [AvailableTransactionVerb.Click]                         = "locator",
         [AvailableTransactionVerb.ClickAndWait]                  = "locator",
         [AvailableTransactionVerb.ClickAt]                       = $"locator{ParameterSeparator}coordString",
         [AvailableTransactionVerb.ClickAtAndWait]                = $"locator{ParameterSeparator}coordString",
         [AvailableTransactionVerb.ClickMouse]                    = $"locator",
         [AvailableTransactionVerb.ClickMouseAndWait]             = $"locator",
         [AvailableTransactionVerb.ClickMouseAt]                  = $"locator{ParameterSeparator}coordString",
         [AvailableTransactionVerb.ClickMouseAtAndWait]           = $"locator{ParameterSeparator}coordString",
         [AvailableTransactionVerb.Comment]                       = "",
         [AvailableTransactionVerb.ControlKeyDown]                = "",
         [AvailableTransactionVerb.ControlKeyUp]                  = "",
         [AvailableTransactionVerb.DoubleClick]                   = "locator",
         [AvailableTransactionVerb.DoubleClickAndWait]            = "locator",
         [AvailableTransactionVerb.DoubleClickAt]                 = $"locator{ParameterSeparator}coordString",
         [AvailableTransactionVerb.DoubleClickAtAndWait]          = $"locator{ParameterSeparator}coordString",
         [AvailableTransactionVerb.DragAndDrop]                   = $"locator{ParameterSeparator}movementsString",
         [AvailableTransactionVerb.DragAndDropToObject]           = $"locatorOfObjectToBeDragged{ParameterSeparator}locatorOfDragDestinationObject",
         [AvailableTransactionVerb.DynamicStepOnNewPage]          = "dynamicStepFunctionalityToggle",
         [AvailableTransactionVerb.FireEvent]                     = $"locator{ParameterSeparator}eventName",
         [AvailableTransactionVerb.FireEventAndWait]              = $"locator{ParameterSeparator}eventName",
         [AvailableTransactionVerb.Focus]                         = "locator",
         [AvailableTransactionVerb.IgnoreDocComplete]             = "",
         [AvailableTransactionVerb.IgnoreErrors]                  = "ignoreErrors",
         [AvailableTransactionVerb.KeyDown]                       = $"locator{ParameterSeparator}keySequence",
         [AvailableTransactionVerb.KeyDownAndWait]                = $"locator{ParameterSeparator}keySequence",
         [AvailableTransactionVerb.KeyPress]                      = $"locator{ParameterSeparator}keySequence",
         [AvailableTransactionVerb.KeyPressAndWait]               = $"locator{ParameterSeparator}keySequence",
         [AvailableTransactionVerb.KeyUp]                         = $"locator{ParameterSeparator}keySequence",
         [AvailableTransactionVerb.KeyUpAndWait]                  = $"locator{ParameterSeparator}keySequence",
         [AvailableTransactionVerb.MouseDown]                     = $"locator",
         [AvailableTransactionVerb.MouseDownAndWait]              = $"locator",
         [AvailableTransactionVerb.MouseDownAt]                   = $"locator{ParameterSeparator}coordString",
         [AvailableTransactionVerb.MouseDownAtAndWait]            = $"locator{ParameterSeparator}coordString",
         [AvailableTransactionVerb.MouseDownRight]                = $"locator",
         [AvailableTransactionVerb.MouseDownRightAndWait]         = $"locator",
         [AvailableTransactionVerb.MouseDownRightAt]              = $"locator{ParameterSeparator}coordString",
         [AvailableTransactionVerb.MouseDownRightAtAndWait]       = $"locator{ParameterSeparator}coordString",
         [AvailableTransactionVerb.MouseMove]                     = $"locator",
         [AvailableTransactionVerb.MouseMoveAndWait]              = $"locator",
         [AvailableTransactionVerb.MouseMoveAt]                   = $"locator{ParameterSeparator}coordString",
         [AvailableTransactionVerb.MouseMoveAtAndWait]            = $"locator{ParameterSeparator}coordString",
         [AvailableTransactionVerb.MouseOut]                      = $"locator",
         [AvailableTransactionVerb.MouseOutAndWait]               = $"locator",
         [AvailableTransactionVerb.MouseOver]                     = $"locator",
         [AvailableTransactionVerb.MouseOverAndWait]              = $"locator",
         [AvailableTransactionVerb.MouseUp]                       = $"locator",
         [AvailableTransactionVerb.MouseUpAndWait]                = $"locator",
         [AvailableTransactionVerb.MouseUpAt]                     = $"locator{ParameterSeparator}coordString",
         [AvailableTransactionVerb.MouseUpAtAndWait]              = $"locator{ParameterSeparator}coordString",
         [AvailableTransactionVerb.MouseUpRight]                  = $"locator",
         [AvailableTransactionVerb.MouseUpRightAndWait]           = $"locator",
         [AvailableTransactionVerb.MouseUpRightAt]                = $"locator{ParameterSeparator}coordString",
         [AvailableTransactionVerb.MouseUpRightAtAndWait]         = $"locator{ParameterSeparator}coordString",
         [AvailableTransactionVerb.Open]                          = $"url;url{ParameterSeparator}method",
         [AvailableTransactionVerb.OpenWhile]                     = $"url{ParameterSeparator}macros;url{ParameterSeparator}macros{ParameterSeparator}method",
         [AvailableTransactionVerb.Pause]                         = "waitTime",
         [AvailableTransactionVerb.PreLoadScript]                 = "script",
         [AvailableTransactionVerb.RemoveAllSelections]           = "locator",
         [AvailableTransactionVerb.RemoveSelection]               = $"locator{ParameterSeparator}optionLocator",
         [AvailableTransactionVerb.RunScript]                     = "script",
         [AvailableTransactionVerb.RunScriptAndWait]              = "script",
         [AvailableTransactionVerb.Select]                        = $"selectLocator{ParameterSeparator}optionLocator",
         [AvailableTransactionVerb.SelectAndWait]                 = $"selectLocator{ParameterSeparator}optionLocator",
         [AvailableTransactionVerb.SendPing]                      = $";waitTime",
         [AvailableTransactionVerb.SendData]                      = $"data;data{ParameterSeparator}format",
         [AvailableTransactionVerb.SendDataAndWait]               = $"data;data{ParameterSeparator}format",
         [AvailableTransactionVerb.SetHeader]                     = $"headerKey{ParameterSeparator}headerValue",
         [AvailableTransactionVerb.SetHeaderAll]                  = $"headerKey{ParameterSeparator}headerValue",
         [AvailableTransactionVerb.SetIndicator]                  = $"token{ParameterSeparator}\"${{extract or var}} macro\"",
         [AvailableTransactionVerb.SetInnerHtml]                  = $"locator{ParameterSeparator}innerHtml",
         [AvailableTransactionVerb.SetInnerText]                  = $"locator{ParameterSeparator}innerText",
         [AvailableTransactionVerb.SetNavigatePostData]           = "postData",
         [AvailableTransactionVerb.SetResponseCode]               = $"code{ParameterSeparator}pattern",
         [AvailableTransactionVerb.SetSpeed]                      = "value",
         [AvailableTransactionVerb.SetStepName]                   = "name",
         [AvailableTransactionVerb.SetTracepoint]                 = $"token{ParameterSeparator}\"${{extract or var}} macro\"",
         [AvailableTransactionVerb.ShiftKeyDown]                  = "",
         [AvailableTransactionVerb.ShiftKeyUp]                    = "",
         [AvailableTransactionVerb.StartNewStep]                  = "",
         [AvailableTransactionVerb.StoreGlobalVariable]           = $"macros{ParameterSeparator}name",
         [AvailableTransactionVerb.StoreScriptVariable]           = $"name{ParameterSeparator}script",
         [AvailableTransactionVerb.StoreVariable]                 = $"macros{ParameterSeparator}name",
         [AvailableTransactionVerb.StopTest]                      = $";boolean;macros",
         [AvailableTransactionVerb.Submit]                        = "formLocator",
         [AvailableTransactionVerb.Type]                          = $"locator{ParameterSeparator}value",
         [AvailableTransactionVerb.TypeAndWait]                   = $"locator{ParameterSeparator}value",
         [AvailableTransactionVerb.TypeKeys]                      = $"locator{ParameterSeparator}value",
         [AvailableTransactionVerb.TypeKeysAndWait]               = $"locator{ParameterSeparator}value",
         [AvailableTransactionVerb.Uncheck]                       = "locator",
         [AvailableTransactionVerb.Verify]                        = "extraction",
         [AvailableTransactionVerb.VerifyBodyText]                = "pattern",
         [AvailableTransactionVerb.VerifyChecked]                 = $"locator",
         [AvailableTransactionVerb.VerifyElementNotPresent]       = $"locator",
         [AvailableTransactionVerb.VerifyElementPresent]          = $"locator",
         [AvailableTransactionVerb.VerifyHtmlSource]              = "pattern",
         [AvailableTransactionVerb.VerifyHttpResponseCode]        = "pattern",
         [AvailableTransactionVerb.VerifyHttpResponseHeader]      = $"responseHeaderKey{ParameterSeparator}pattern",
         [AvailableTransactionVerb.VerifyLocation]                = "pattern",
         [AvailableTransactionVerb.VerifyNotBodyText]             = "pattern",
         [AvailableTransactionVerb.VerifyNotChecked]              = $"locator",
         [AvailableTransactionVerb.VerifyNotHtmlSource]           = "pattern",
         [AvailableTransactionVerb.VerifyNotHttpResponseCode]     = "pattern",
         [AvailableTransactionVerb.VerifyNotHttpResponseHeader]   = $"responseHeaderKey{ParameterSeparator}pattern",
         [AvailableTransactionVerb.VerifyNotLocation]             = "pattern",
         [AvailableTransactionVerb.VerifyNotSelectedId]           = $"selectLocator{ParameterSeparator}pattern",
         [AvailableTransactionVerb.VerifyNotSelectedIndex]        = $"selectLocator{ParameterSeparator}pattern",
         [AvailableTransactionVerb.VerifyNotSelectedLabel]        = $"selectLocator{ParameterSeparator}pattern",
         [AvailableTransactionVerb.VerifyNotSelectedValue]        = $"selectLocator{ParameterSeparator}pattern",
         [AvailableTransactionVerb.VerifyNotText]                 = $"locator{ParameterSeparator}pattern",
         [AvailableTransactionVerb.VerifyNotTitle]                = "pattern",
         [AvailableTransactionVerb.VerifyNotValue]                = $"locator{ParameterSeparator}pattern",
         [AvailableTransactionVerb.VerifyNotVisible]              = $"locator",
         [AvailableTransactionVerb.VerifySelectedId]              = $"selectLocator{ParameterSeparator}pattern",
         [AvailableTransactionVerb.VerifySelectedIndex]           = $"selectLocator{ParameterSeparator}pattern",
         [AvailableTransactionVerb.VerifySelectedLabel]           = $"selectLocator{ParameterSeparator}pattern",
         [AvailableTransactionVerb.VerifySelectedValue]           = $"selectLocator{ParameterSeparator}pattern",
         [AvailableTransactionVerb.VerifyText]                    = $"locator{ParameterSeparator}pattern",
         [AvailableTransactionVerb.VerifyTextNotPresent]          = $"pattern",
         [AvailableTransactionVerb.VerifyTextPresent]             = $"pattern",
         [AvailableTransactionVerb.VerifyTitle]                   = $"pattern",
         [AvailableTransactionVerb.VerifyValue]                   = $"locator{ParameterSeparator}pattern",
         [AvailableTransactionVerb.VerifyVisible]                 = "locator",
         [AvailableTransactionVerb.WaitForBodyText]               = $"pattern;pattern{ParameterSeparator}waitTime",
         [AvailableTransactionVerb.WaitForChecked]                = $"locator;locator{ParameterSeparator}waitTime",
         [AvailableTransactionVerb.WaitForElementNotPresent]      = $"locator;locator{ParameterSeparator}waitTime",
         [AvailableTransactionVerb.WaitForElementPresent]         = $"locator;locator{ParameterSeparator}waitTime",
         [AvailableTransactionVerb.WaitForHtmlSource]             = $"pattern;pattern{ParameterSeparator}waitTime",
         [AvailableTransactionVerb.WaitForLocation]               = $"pattern;pattern{ParameterSeparator}waitTime",
         [AvailableTransactionVerb.WaitForNoRequest]              = $"waitTime",
         [AvailableTransactionVerb.WaitForNotBodyText]            = $"pattern;pattern{ParameterSeparator}waitTime",
         [AvailableTransactionVerb.WaitForNotChecked]             = $"locator;locator{ParameterSeparator}waitTime",
         [AvailableTransactionVerb.WaitForNotHtmlSource]          = $"pattern;pattern{ParameterSeparator}waitTime",
         [AvailableTransactionVerb.WaitForNotLocation]            = $"pattern;pattern{ParameterSeparator}waitTime",
         [AvailableTransactionVerb.WaitForNotSelectedId]          = $"selectLocator{ParameterSeparator}pattern;selectLocator{ParameterSeparator}pattern{ParameterSeparator}waitTime",
         [AvailableTransactionVerb.WaitForNotSelectedIndex]       = $"selectLocator{ParameterSeparator}pattern;selectLocator{ParameterSeparator}pattern{ParameterSeparator}waitTime",
         [AvailableTransactionVerb.WaitForNotSelectedLabel]       = $"selectLocator{ParameterSeparator}pattern;selectLocator{ParameterSeparator}pattern{ParameterSeparator}waitTime",
         [AvailableTransactionVerb.WaitForNotSelectedValue]       = $"selectLocator{ParameterSeparator}pattern;selectLocator{ParameterSeparator}pattern{ParameterSeparator}waitTime",
         [AvailableTransactionVerb.WaitForNotText]                = $"locator{ParameterSeparator}pattern;locator{ParameterSeparator}pattern{ParameterSeparator}waitTime",
         [AvailableTransactionVerb.WaitForNotTitle]               = $"pattern;pattern{ParameterSeparator}waitTime",
         [AvailableTransactionVerb.WaitForNotValue]               = $"locator{ParameterSeparator}pattern;locator{ParameterSeparator}pattern{ParameterSeparator}waitTime",
         [AvailableTransactionVerb.WaitForNotVisible]             = $"locator;locator{ParameterSeparator}waitTime",
         [AvailableTransactionVerb.WaitForSelectedId]             = $"selectLocator{ParameterSeparator}pattern;selectLocator{ParameterSeparator}pattern{ParameterSeparator}waitTime",
         [AvailableTransactionVerb.WaitForSelectedIndex]          = $"selectLocator{ParameterSeparator}pattern;selectLocator{ParameterSeparator}pattern{ParameterSeparator}waitTime",
         [AvailableTransactionVerb.WaitForSelectedLabel]          = $"selectLocator{ParameterSeparator}pattern;selectLocator{ParameterSeparator}pattern{ParameterSeparator}waitTime",
         [AvailableTransactionVerb.WaitForSelectedValue]          = $"selectLocator{ParameterSeparator}pattern;selectLocator{ParameterSeparator}pattern{ParameterSeparator}waitTime",
         [AvailableTransactionVerb.WaitForText]                   = $"locator{ParameterSeparator}pattern;locator{ParameterSeparator}pattern{ParameterSeparator}waitTime",
         [AvailableTransactionVerb.WaitForTextNotPresent]         = $"pattern;pattern{ParameterSeparator}waitTime",
         [AvailableTransactionVerb.WaitForTextPresent]            = $"pattern;pattern{ParameterSeparator}waitTime",
         [AvailableTransactionVerb.WaitForTitle]                  = $"pattern;pattern{ParameterSeparator}waitTime",
         [AvailableTransactionVerb.WaitForUrl]                    = "pattern",
         [AvailableTransactionVerb.WaitForValue]                  = $"locator{ParameterSeparator}pattern;locator{ParameterSeparator}pattern{ParameterSeparator}waitTime",
         [AvailableTransactionVerb.WaitForVisible]                = $"locator;locator{ParameterSeparator}waitTime",
         [AvailableTransactionVerb.UploadFile]                    = $"elementIdentifier{ParameterSeparator}fileName",
      };

      /// <summary>
      /// Answers whether a verb may be used in a test of the given type by picking a rule from the
      /// test type. Transaction allows every verb, API and WebSocket consult their allow-lists, and
      /// any other value, including an integer cast to the enum, returns false. Traces:
      /// (SetNavigatePostData, Api) is true, (SetNavigatePostData, WebSocket) is false, and (Click,
      /// Transaction) is true although Click is in neither list. The result says nothing about
      /// MethodSignatures; for a verb that may have no entry there, TryGetValue returns false where
      /// the indexer throws KeyNotFoundException.
      /// </summary>
      public static bool IsAvailableForTestType(AvailableTransactionVerb verb, AvailableDisplayTestType testType)
      {
         // No default case: an unmatched test type leaves the switch and reaches the final return,
         // so nothing here throws for an unknown value.
         switch (testType)
         {
            // Transaction tests skip both allow-lists, so adding or removing keys in either
            // dictionary never changes the result for this type.
            case AvailableDisplayTestType.Transaction:
               return true;
            case AvailableDisplayTestType.Api:
               // Key presence alone decides, matched by enum value through the dictionary's
               // default comparer; (AssertHttpResponseHeader, Api) finds the key and returns true
               // without reading the stored value.
               return _availableApiVerbs.ContainsKey(verb);
            case AvailableDisplayTestType.WebSocket:
               // Same rule against the WebSocket list: (AssertData, WebSocket) is true, while
               // AssertHtmlSource, allowed for API tests, is refused here because it is not a key
               // in this list.
               return _availableWebSocketVerbs.ContainsKey(verb);
         }

         // Fallback for test types without a case: they get no verbs at all, so a new test type
         // accepts nothing until it gains a case above.
         return false;
      }
   }
}
