/*
 * Serializes and deserializes a synthetic node test to and from a versioned binary stream. Write
 * and Read mirror each other step for step: the base part comes first, then the class's own
 * Version picks the layout. Versions above 30 hand the whole object to a BSON serializer. Older
 * versions use a hand-written field sequence whose nested version checks add fields in a fixed
 * order. Any change to one method must be made the same way in the other, or every field after the
 * change is read from the wrong position.
 */
using MivoRia.Common.Core;
using MivoRia.Common.Core.Har;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.IO;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    public partial class SyntheticNodeTest : BaseVersionedData
    {
        #region WriteRead

        /// <summary>
        /// Lays out the object for the version it carries, not for the newest format, so a record
        /// stays readable by code built for that version. The field order and each field's width
        /// here must match Read exactly. For example, a version 15 record ends after
        /// _expectedRuntime because the next field needs a version above 16.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            // The base class's data goes first, so Read must also call base.Read before reading
            // any field of this class.
            base.Write(writer);

            // The version is captured once, and every branch below uses this single value. Read
            // captures it at the same point, so both methods make the same choices.
            byte currentVersion = Version;

            // Above 30 the object is stored as BSON and the hand-written layout below is skipped.
            // Versions up to 30 keep the field-by-field format.
            if (currentVersion > 30)
            {
                // Above 37 the byte-dictionary writer is used. The cast throws
                // InvalidCastException if the object does not implement IJsonWriterByteDictionary.
                // Read makes the matching cast to IJsonReaderByteDictionary.
                if (currentVersion > 37)
                {
                    JsonObject.WriteByteBson((IJsonWriterByteDictionary)this, writer, false, 4);
                }
                else if (currentVersion > JsonSizeV7)
                {
                    // Versions from above JsonSizeV7 up to 37 use WriteBson with a last argument
                    // of 4. Read calls ReadBson for every version from 31 to 37 and passes no such
                    // argument.
                    JsonObject.WriteBson(this, writer, false, 4);
                }
                else
                {
                    // Exactly JsonSizeV7 passes 3, and any lower version that is still above 30
                    // passes 2.
                    if (currentVersion == JsonSizeV7)
                    {
                        JsonObject.WriteBson(this, writer, false, 3);
                    }
                    else
                    {
                        JsonObject.WriteBson(this, writer, false, 2);
                    }
                }

                // The end-of-record marker is added only above 33, so BSON records for versions 31
                // to 33 end without one. Read applies the same check.
                if (currentVersion > 33)
                {
                    writer.WriteEndOfRecord();
                }

                // This return keeps the BSON path from falling through into the field-by-field
                // layout and the final marker below.
                return;
            }

            // Start of the field-by-field layout. The field's type decides which BinaryWriter
            // overload runs, and Read uses the reads of matching width: Int64 for the id and one
            // byte each for the test version and group number.
            writer.Write(_testId);
            writer.Write(_testVersion);
            writer.Write(_groupNumber);
            // A constant true is written so the layout keeps this slot. Read consumes the boolean
            // and discards it so that all later fields stay aligned.
            writer.Write(true);

            // Above 11 the test flags are written as 8 bytes, and up to 11 as 4 bytes. The cast to
            // int drops the upper 32 bits, so flags above bit 31 are lost in older records. For
            // example, version 11 writes 4 bytes and version 12 writes 8.
            if (currentVersion > 11)
            {
                writer.Write(_testBitFlags);
            }
            else
            {
                writer.Write((int)_testBitFlags);
            }

            // The same width rule applies to monitor type flags, with the change above 19 rather
            // than above 11.
            if (currentVersion > 19)
            {
                writer.Write(_monitorTypeBitFlags);
            }
            else
            {
                writer.Write((int)_monitorTypeBitFlags);
            }

            writer.Write(_syntheticLocationId);
            writer.Write(_divisionId);
            writer.Write(_instantaneousId);
            // Strings use two length-prefix variants, WriteVarString1 and WriteVarString2. Each
            // field must be read with the variant of the same number, or the prefix is misread.
            writer.WriteVarString2(_url);
            writer.WriteVarString2(_requestPostData);
            writer.WriteDateTime(_reportWindowTime);
            writer.WriteDateTime(_creationTime);
            writer.Write(_httpMethodTypeId);
            writer.Write(_authenticationMethodTypeId);

            // Above JsonSizeV5 a flag says whether the user name is stored encrypted. Older
            // versions always store it as plain text, and Read sets the flag to false for them.
            if (currentVersion > JsonSizeV5)
            {
                writer.Write(_hasEncryptedUserName);

                // The encrypted form is written as a byte blob from EncryptUserName. Read reads it
                // as bytes and decrypts it only after both password fields have been consumed.
                if (_hasEncryptedUserName)
                {
                    writer.WriteVarBinary1(EncryptUserName());
                }
                else
                {
                    writer.WriteVarString1(_authenticationUserName);
                }
            }
            else
            {
                writer.WriteVarString1(_authenticationUserName);
            }

            // The password and its key are written as raw byte blobs in this order, and Read reads
            // them back in the same order.
            writer.WriteVarBinary1(_authenticationPassword);
            writer.WriteVarBinary1(_authenticationPasswordKey);

            // Above 8, each of the three lists is written as a one-byte count followed by per-item
            // records that receive the version. The byte count limits each list to 255 items.
            // Transaction steps are no longer written from this version on.
            if (currentVersion > 8)
            {
                // The loop indexes the list with the null-forgiving operator, so it relies on the
                // count being 0 whenever the list is null.
                byte count = CountAlertGroupItems;
                writer.Write(count);

                for (byte i = 0; i < count; i++)
                {
                    _listAlertGroupItems![i].WriteForSyntheticNodeTest(writer, currentVersion);
                }

                count = CountRequestHeaders;
                writer.Write(count);

                for (byte i = 0; i < count; i++)
                {
                    _listRequestHeaders![i].WriteForSyntheticNodeTest(writer, currentVersion);
                }

                count = CountCustomTestDataElements;
                writer.Write(count);

                for (byte i = 0; i < count; i++)
                {
                    _listCustomTestDataElements![i].WriteForSyntheticNodeTest(writer, currentVersion);
                }
            }
            else
            {
                // Up to version 8 the generic collection writer stores all four lists, including
                // transaction steps, and Read uses ReadList1 in the same order.
                writer.WriteCollection1(_listTransactionSteps);
                writer.WriteCollection1(_listAlertGroupItems);
                writer.WriteCollection1(_listRequestHeaders);
                writer.WriteCollection1(_listCustomTestDataElements);
            }

            // From here each nested check adds the fields introduced in that version. A record
            // stops at the first check its version fails, so new fields must go in the innermost
            // branch.
            if (currentVersion > 1)
            {
                writer.Write(_testTypeId);

                if (currentVersion > 2)
                {
                    writer.Write(_ftpTestBitFlags);
                    writer.Write(_ftpTestUploadFileSize);

                    if (currentVersion > 3)
                    {
                        writer.Write(_captureSnapshotFilmStripFreq);

                        if (currentVersion > 4)
                        {
                            writer.WriteVarString1(_pingOverride);

                            if (currentVersion > 5)
                            {
                                writer.Write(_dnsQueryTypeId);

                                // Enum values are cast to byte, so each is stored in one byte, and
                                // Read casts the byte back to the enum type.
                                if (currentVersion > 6)
                                {
                                    writer.Write((byte)_apiPostUrlRealTimeFormatType);
                                    writer.WriteVarString2(_apiPostUrlRealTime);
                                    writer.Write((byte)_divisionParentType);
                                    writer.Write(_divisionParentId);
                                    writer.WriteVarString1(_testName);

                                    // The real-time summary alert items follow the same rule as
                                    // the lists above: a counted per-item form above 8 and the
                                    // collection writer otherwise.
                                    if (currentVersion > 8)
                                    {
                                        byte count1 = CountApiRealTimeSummaryAlertGroupItems;
                                        writer.Write(count1);

                                        for (byte i = 0; i < count1; i++)
                                        {
                                            _listApiRealTimeSummaryAlertGroupItems![i].WriteForSyntheticNodeTest(writer, currentVersion);
                                        }
                                    }
                                    else
                                    {
                                        writer.WriteCollection1(_listApiRealTimeSummaryAlertGroupItems);
                                    }

                                    // Above 7 the user agent type is written. Exactly version 8
                                    // then stores the mini HAR log through WriteObject in the else
                                    // branch below.
                                    if (currentVersion > 7)
                                    {
                                        writer.Write((byte)_emulatedPlusUserAgentType);

                                        if (currentVersion > 8)
                                        {
                                            // Above 8 a presence flag comes before the mini HAR
                                            // log, so a null log costs one byte and Read creates a
                                            // log only when the flag is true.
                                            bool includesMiniHar = _miniHarLog != null;
                                            writer.Write(includesMiniHar);

                                            if (includesMiniHar)
                                            {
                                                _miniHarLog!.WriteForSyntheticNodeTest(writer);
                                            }

                                            // Above 9 the post-data format type and the extra
                                            // configuration string are added, then the nesting
                                            // goes on for later versions.
                                            if (currentVersion > 9)
                                            {
                                                writer.Write((byte)_requestPostDataFormatType);
                                                writer.WriteVarString1(_additionalConfigurationData);

                                                if (currentVersion > 10)
                                                {
                                                    writer.Write(_width);
                                                    writer.Write(_height);

                                                    // Version 12 adds nothing in this branch, so the
                                                    // run-time fields begin above 12. The 8-byte test
                                                    // flags from the check above 11 are the only change
                                                    // for that version.
                                                    if (currentVersion > 12)
                                                    {
                                                        writer.WriteDateTime(_actualRuntime);
                                                        writer.WriteTimeSpan(_actualRuntimeSpanOffset);
                                                        writer.Write(_runMinutesFrequency);

                                                        if (currentVersion > 13)
                                                        {
                                                            // Each insight dictionary is written as a one-byte
                                                            // count followed by key and value pairs. The
                                                            // enumeration order of the dictionary decides the
                                                            // order on the stream, and Read rebuilds the
                                                            // dictionary from it.
                                                            byte count = CountDivisionInsightIndicators;
                                                            writer.Write(count);

                                                            // The dictionary is enumerated only when the count
                                                            // is positive, which avoids dereferencing a null
                                                            // dictionary when the count is 0.
                                                            if (0 < count)
                                                            {
                                                                foreach (KeyValuePair<string, int> settingNameValue in _dictionaryDivisionInsightIndicators!)
                                                                {
                                                                    writer.WriteVarString1(settingNameValue.Key);
                                                                    writer.Write(settingNameValue.Value);
                                                                }
                                                            }

                                                            // The tracepoints use the same count-then-pairs
                                                            // layout as the indicators above.
                                                            count = CountDivisionInsightTracepoints;
                                                            writer.Write(count);

                                                            if (0 < count)
                                                            {
                                                                foreach (KeyValuePair<string, int> settingNameValue in _dictionaryDivisionInsightTracepoints!)
                                                                {
                                                                    writer.WriteVarString1(settingNameValue.Key);
                                                                    writer.Write(settingNameValue.Value);
                                                                }
                                                            }

                                                            writer.Write(_pingAttempts);
                                                            writer.Write(_pingBufferSize);

                                                            if (currentVersion > 14)
                                                            {
                                                                writer.WriteDateTime(_expectedRuntime);

                                                                if (currentVersion > 16)
                                                                {
                                                                    writer.Write(_waitForNoRequestOverride);

                                                                    if (currentVersion > 17)
                                                                    {
                                                                        // The certificate uses the 4-suffixed binary writer,
                                                                        // and it is written through the CertificateData
                                                                        // property rather than a field.
                                                                        writer.WriteVarBinary4(CertificateData);

                                                                        if (currentVersion > 20)
                                                                        {
                                                                            writer.Write(_maxStepRuntimeSecOverride);

                                                                            // File references are written as a one-byte count
                                                                            // followed by each reference's own record. The
                                                                            // dictionary keys are not written, because Read
                                                                            // rebuilds each key from the reference's
                                                                            // ReferenceName.
                                                                            if (currentVersion > 21)
                                                                            {
                                                                                count = CountFileReferences;
                                                                                writer.Write(count);

                                                                                if (0 < count)
                                                                                {
                                                                                    foreach (KeyValuePair<string, FeederFileReference> kvp in _dictionaryFileReferences!)
                                                                                    {
                                                                                        kvp.Value.Write(writer);
                                                                                    }
                                                                                }

                                                                                // The thresholds from here are named constants
                                                                                // rather than literals, and Read has to test the
                                                                                // same constants at the same depth.
                                                                                if (currentVersion > JsonSizeV2)
                                                                                {
                                                                                    writer.Write(_apiPostUrlRealTimeNumOfAttemptsBeforeAlert);

                                                                                    if (currentVersion > JsonSizeV4)
                                                                                    {
                                                                                        writer.WriteVarString2(_customizedFormatData);

                                                                                        if (currentVersion > JsonSizeV6)
                                                                                        {
                                                                                            writer.Write(_isUsingCloudStorageOverride);

                                                                                            // The self-zone fields are written above 29. Read
                                                                                            // gates the same fields on JsonSizeV6 + 1.
                                                                                            if (currentVersion > 29)
                                                                                            {
                                                                                                writer.WriteVarString2(_selfZonePattern);
                                                                                                writer.Write(_isSelfZonePatternInRegexFormat);
                                                                                                writer.Write(_selfZoneRegexFlags);
                                                                                            }
                                                                                        }
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Exactly version 8 stores the mini HAR log through
                                            // the general object writer, with no presence flag
                                            // from this method.
                                            writer.WriteObject(_miniHarLog);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The end-of-record marker closes every field-by-field record, whatever its version,
            // and Read checks it last.
            writer.WriteEndOfRecord();
        }

        /// <summary>
        /// Restores the object by following the same branches as Write for the version the stream
        /// carries. Fields that belong to newer versions are not read and keep whatever value they
        /// held before. The legacy path starts with ClearLight before any field is assigned.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            // The base data must be read first, since Write puts it first and this class's fields
            // start right after it.
            base.Read(reader);

            byte currentVersion = Version;

            // The BSON path matches Write: byte-dictionary BSON above 37 and plain BSON for 31 to
            // 37, each followed by a marker only above 33.
            if (currentVersion > 30)
            {
                if (currentVersion > 37)
                {
                    JsonObject.ReadByteBson((IJsonReaderByteDictionary)this, reader, false);
                }
                else
                {
                    JsonObject.ReadBson(this, reader, false);
                }
                if (currentVersion > 33)
                {
                    reader.ReadEndOfRecord();
                }
                return;
            }

            // ClearLight runs only on the field-by-field path, before any field is assigned. The
            // BSON path returns earlier and does not call it.
            ClearLight();

            _testId = reader.ReadInt64();
            _testVersion = reader.ReadByte();
            _groupNumber = reader.ReadByte();
            // Consumes the constant boolean that Write puts in this slot. The value is discarded
            // so that the next field starts at the right position.
            reader.ReadBoolean();

            // The width must follow Write's version rule: an 8-byte read above 11 and a 4-byte
            // read widened to long otherwise.
            if (currentVersion > 11)
            {
                _testBitFlags = reader.ReadInt64();
            }
            else
            {
                _testBitFlags = reader.ReadInt32();
            }

            if (currentVersion > 19)
            {
                _monitorTypeBitFlags = reader.ReadInt64();
            }
            else
            {
                _monitorTypeBitFlags = reader.ReadInt32();
            }

            // The widths here fix the layout that Write's overloads must produce: two bytes for
            // the location, four for the division and eight for the instantaneous id.
            _syntheticLocationId = reader.ReadInt16();
            _divisionId = reader.ReadInt32();
            _instantaneousId = reader.ReadInt64();
            reader.ReadVarString2(ref _url);
            reader.ReadVarString2(ref _requestPostData);
            reader.ReadDateTime(ref _reportWindowTime);
            reader.ReadDateTime(ref _creationTime);
            _httpMethodTypeId = reader.ReadByte();
            _authenticationMethodTypeId = reader.ReadByte();

            // Holds the encrypted user name bytes until the password fields have been read. It
            // stays null when the name is stored as plain text.
            byte[]? authUserNameBytes = null;

            if (currentVersion > JsonSizeV5)
            {
                _hasEncryptedUserName = reader.ReadBoolean();

                if (_hasEncryptedUserName)
                {
                    reader.ReadVarBinary1(ref authUserNameBytes, true);
                }
                else
                {
                    reader.ReadVarString1(ref _authenticationUserName);
                }
            }
            else
            {
                // Versions up to JsonSizeV5 carry no encryption flag, so the flag is reset here.
                // Otherwise a value left from earlier could trigger decryption below.
                reader.ReadVarString1(ref _authenticationUserName);
                _hasEncryptedUserName = false;
            }

            reader.ReadVarBinary1(ref _authenticationPassword, true);
            reader.ReadVarBinary1(ref _authenticationPasswordKey, true);

            // Decryption waits until the stream is past both password blobs, and it runs only when
            // encrypted bytes were actually read.
            if (_hasEncryptedUserName && authUserNameBytes != null)
            {
                _authenticationUserName = DecryptBytes(authUserNameBytes);
            }

            // Above 8 all four lists are reset to null first. A list with a count of 0 therefore
            // stays null instead of keeping old items, and transaction steps are always null for
            // these versions.
            if (currentVersion > 8)
            {
                _listTransactionSteps = null;
                _listAlertGroupItems = null;
                _listRequestHeaders = null;
                _listCustomTestDataElements = null;

                // Each count is one byte, matching Write. A list is created only when its count is
                // positive, so an empty list written out comes back as null.
                byte count = reader.ReadByte();

                if (0 < count)
                {
                    // The list is given the exact capacity it needs. Each item reads its own
                    // record and receives the version so that it can choose its layout.
                    _listAlertGroupItems = new List<FeederAlertGroupItem>(count);

                    for (byte i = 0; i < count; i++)
                    {
                        var alertGroupItem = new FeederAlertGroupItem();

                        alertGroupItem.ReadForSyntheticNodeTest(reader, currentVersion);

                        _listAlertGroupItems.Add(alertGroupItem);
                    }
                }

                count = reader.ReadByte();

                if (0 < count)
                {
                    _listRequestHeaders = new List<FeederAssociatedRequestHeaderFlyweight>(count);

                    for (byte i = 0; i < count; i++)
                    {
                        var testRequestHeader = new FeederAssociatedRequestHeaderFlyweight();

                        testRequestHeader.ReadForSyntheticNodeTest(reader, currentVersion);

                        _listRequestHeaders.Add(testRequestHeader);
                    }
                }

                count = reader.ReadByte();

                if (0 < count)
                {
                    _listCustomTestDataElements = new List<FeederCustomTestDataElementFlyweight>(count);

                    for (byte i = 0; i < count; i++)
                    {
                        var feederCustomTestDataElement = new FeederCustomTestDataElementFlyweight();

                        feederCustomTestDataElement.ReadForSyntheticNodeTest(reader, currentVersion);

                        _listCustomTestDataElements.Add(feederCustomTestDataElement);
                    }
                }
            }
            else
            {
                // Up to version 8 the lists are read with ReadList1 in the same order Write used
                // WriteCollection1, including transaction steps.
                reader.ReadList1(ref _listTransactionSteps);
                reader.ReadList1(ref _listAlertGroupItems);
                reader.ReadList1(ref _listRequestHeaders);
                reader.ReadList1(ref _listCustomTestDataElements);
            }

            if (currentVersion > 1)
            {
                // TestTypeId, FtpTestUploadFileSize and CaptureSnapshotFilmStripFreq are assigned
                // through their properties, so any setter logic runs during the load. The other
                // fields are assigned directly.
                TestTypeId = reader.ReadByte();

                if (currentVersion > 2)
                {
                    _ftpTestBitFlags = reader.ReadInt32();
                    FtpTestUploadFileSize = reader.ReadInt32();

                    if (currentVersion > 3)
                    {
                        CaptureSnapshotFilmStripFreq = reader.ReadInt16();

                        if (currentVersion > 4)
                        {
                            reader.ReadVarString1(ref _pingOverride);

                            if (currentVersion > 5)
                            {
                                // The DNS query type is read as an unsigned 16-bit value, so
                                // Write's field must also be two bytes wide.
                                _dnsQueryTypeId = reader.ReadUInt16();

                                if (currentVersion > 6)
                                {
                                    _apiPostUrlRealTimeFormatType = (AvailableApiPostFormatType)reader.ReadByte();
                                    reader.ReadVarString2(ref _apiPostUrlRealTime);
                                    _divisionParentType = (AvailableObjectType)reader.ReadByte();
                                    _divisionParentId = reader.ReadInt64();
                                    reader.ReadVarString1(ref _testName);

                                    if (currentVersion > 8)
                                    {
                                        // The summary alert items use the counted form above 8.
                                        // When the count is 0 the list is not assigned and keeps
                                        // its existing value.
                                        byte count1 = reader.ReadByte();

                                        if (0 < count1)
                                        {
                                            _listApiRealTimeSummaryAlertGroupItems = new List<FeederAlertGroupItem>(count1);

                                            for (byte i = 0; i < count1; i++)
                                            {
                                                var alertObj = new FeederAlertGroupItem();
                                                alertObj.ReadForSyntheticNodeTest(reader, currentVersion);
                                                _listApiRealTimeSummaryAlertGroupItems.Add(alertObj);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        reader.ReadList1(ref _listApiRealTimeSummaryAlertGroupItems);
                                    }

                                    if (currentVersion > 7)
                                    {
                                        _emulatedPlusUserAgentType = (AvailableUserAgentType)reader.ReadByte();

                                        if (currentVersion > 8)
                                        {
                                            // The presence flag decides whether a new MiniHarLog
                                            // is created. When the flag is false, _miniHarLog is
                                            // not assigned here.
                                            bool includesMiniHar = reader.ReadBoolean();

                                            if (includesMiniHar)
                                            {
                                                _miniHarLog = new MiniHarLog();
                                                _miniHarLog.ReadForSyntheticNodeTest(reader);
                                            }

                                            if (currentVersion > 9)
                                            {
                                                _requestPostDataFormatType = (AvailableTextFormatType)reader.ReadByte();
                                                reader.ReadVarString1(ref _additionalConfigurationData);

                                                if (currentVersion > 10)
                                                {
                                                    _width = reader.ReadInt16();
                                                    _height = reader.ReadInt16();

                                                    if (currentVersion > 12)
                                                    {
                                                        reader.ReadDateTime(ref _actualRuntime);
                                                        reader.ReadTimeSpan(ref _actualRuntimeSpanOffset);
                                                        _runMinutesFrequency = reader.ReadInt32();

                                                        if (currentVersion > 13)
                                                        {
                                                            // Reads the insight indicators as count-prefixed
                                                            // pairs. The tracepoints below reuse the same
                                                            // variable for their own count.
                                                            byte countJsonPairsString = reader.ReadByte();

                                                            if (0 < countJsonPairsString)
                                                            {
                                                                // The capacity is 1 + 2 × count, so a count of 3
                                                                // reserves 7 slots. This is more room than the
                                                                // entries need.
                                                                _dictionaryDivisionInsightIndicators = new Dictionary<string, int>(1 + (2 * countJsonPairsString));

                                                                string? key = null;

                                                                for (byte i = 0; i < countJsonPairsString; i++)
                                                                {
                                                                    // The same key variable is reused by reference for
                                                                    // each pair. Assigning through the indexer means a
                                                                    // repeated key overwrites the earlier value instead
                                                                    // of throwing.
                                                                    reader.ReadVarString1(ref key);
                                                                    _dictionaryDivisionInsightIndicators![key] = reader.ReadInt32();
                                                                }
                                                            }

                                                            countJsonPairsString = reader.ReadByte();

                                                            if (0 < countJsonPairsString)
                                                            {
                                                                _dictionaryDivisionInsightTracepoints = new Dictionary<string, int>(1 + (2 * countJsonPairsString));

                                                                string? key = null;

                                                                for (byte i = 0; i < countJsonPairsString; i++)
                                                                {
                                                                    reader.ReadVarString1(ref key);
                                                                    _dictionaryDivisionInsightTracepoints![key] = reader.ReadInt32();
                                                                }
                                                            }

                                                            _pingAttempts = reader.ReadInt16();
                                                            _pingBufferSize = reader.ReadInt16();

                                                            if (currentVersion > 14)
                                                            {
                                                                reader.ReadDateTime(ref _expectedRuntime);

                                                                if (currentVersion > 16)
                                                                {
                                                                    _waitForNoRequestOverride = reader.ReadInt16();

                                                                    if (currentVersion > 17)
                                                                    {
                                                                        // A property cannot be passed by ref, so the
                                                                        // certificate goes through a local and is assigned
                                                                        // back through the setter.
                                                                        byte[]? certToken = CertificateData;
                                                                        reader.ReadVarBinary4(ref certToken, true);
                                                                        CertificateData = certToken;

                                                                        if (currentVersion > 20)
                                                                        {
                                                                            _maxStepRuntimeSecOverride = reader.ReadInt16();

                                                                            if (currentVersion > 21)
                                                                            {
                                                                                // File references are read in the count-then-record
                                                                                // form that Write produces.
                                                                                byte count = reader.ReadByte();


                                                                                if (0 < count)
                                                                                {
                                                                                    // The capacity follows the same 1 + 2 × count
                                                                                    // formula used for the insight dictionaries.
                                                                                    _dictionaryFileReferences = new Dictionary<string, FeederFileReference>(1 + (2 * count));

                                                                                    for (byte i = 0; i < count; i++)
                                                                                    {
                                                                                        var fileReference = new FeederFileReference();
                                                                                        fileReference.Read(reader);
                                                                                        // Each key comes from the reference's ReferenceName
                                                                                        // after it has been read. Two references with the
                                                                                        // same name leave only the last one in the
                                                                                        // dictionary.
                                                                                        _dictionaryFileReferences[fileReference.ReferenceName] = fileReference;
                                                                                    }
                                                                                }

                                                                                if (currentVersion > JsonSizeV2)
                                                                                {
                                                                                    _apiPostUrlRealTimeNumOfAttemptsBeforeAlert = reader.ReadByte();

                                                                                    if (currentVersion > JsonSizeV4)
                                                                                    {
                                                                                        reader.ReadVarString2(ref _customizedFormatData);

                                                                                        if (currentVersion > JsonSizeV6)
                                                                                        {
                                                                                            _isUsingCloudStorageOverride = reader.ReadBoolean();

                                                                                            if (currentVersion > JsonSizeV6 + 1)
                                                                                            {
                                                                                                // The pattern is read into a local and assigned
                                                                                                // through the SelfZonePattern property, so any
                                                                                                // setter logic runs on it.
                                                                                                string? selfZonePattern = null;
                                                                                                reader.ReadVarString2(ref selfZonePattern);
                                                                                                SelfZonePattern = selfZonePattern;
                                                                                                _isSelfZonePatternInRegexFormat = reader.ReadBoolean();
                                                                                                _selfZoneRegexFlags = reader.ReadInt32();
                                                                                            }
                                                                                        }
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Exactly version 8 reads the mini HAR log through the
                                            // general object reader, which matches Write's
                                            // WriteObject call.
                                            reader.ReadObject(ref _miniHarLog, false);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Verifies the end-of-record marker that Write always puts on field-by-field records.
            // It runs after every version branch, whatever the version.
            reader.ReadEndOfRecord();
        }

        #endregion WriteRead
    }
}
