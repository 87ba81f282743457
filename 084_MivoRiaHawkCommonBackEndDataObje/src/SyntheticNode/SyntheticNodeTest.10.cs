/*
 * Serializes and deserializes a synthetic node test to and from a binary stream, picking the
 * layout from the record's Version byte. Both methods first hand the stream to the base class.
 * They then read Version: above 30 the whole object goes through the JsonObject BSON helpers, and
 * at 30 or below each field is written in a fixed order, with each higher version adding fields
 * inside a nested chain of version checks. Write and Read must branch the same way and use the
 * same widths in the same order, because the legacy layout stores values in sequence with no field
 * names. From version 9 the lists and dictionaries carry a one-byte count, so each holds at most
 * 255 entries in that form.
 */
#nullable disable

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

using System;
using System.IO;
using System.Collections.Generic;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Har;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;

/// <summary>
/// Synthetic node test definition.
/// </summary>
public partial class SyntheticNodeTest : BaseVersionedData, ICloneable, IComparable<SyntheticNodeTest>, IDataValidator,
                                         IEquatable<SyntheticNodeTest>, IInstantTestDefinition,
                                         IJsonReaderWriter,
                                         IJsonRequestReader, IJsonReaderWriterByteDictionary, IKey, IRandomize
{

#region Binary Serialization

    /// <summary>
    /// Writes the data members for this instance to the binary writer.
    /// </summary>
    /// <param name="writer">The <see cref="BinaryWriter"/> to write to.</param>
    public override void Write(BinaryWriter writer)
    {
        // The base class part comes first in the stream, and Read calls base.Read at the same
        // position so both sides stay aligned.
        base.Write(writer);

        // Every branch below depends on this one value. Read takes the same branches for the same
        // Version, so a new field must be added to both methods under the same condition.
        byte version = Version;

        // Records above version 30 skip the field-by-field list and store the whole object through
        // the JsonObject BSON helpers, then return early.
        if (version > 30)
        {
            // Above 37 the byte-oriented writer is used, which Read pairs with ReadByteBson.
            // Otherwise the plain BSON writer is used, with its last argument set to 4, 3 or 2 by
            // how Version compares with JsonSizeV7.
            if (version > 37)
            {
                // Passes this object whole, so the fields written depend on what JsonObject
                // serializes, not on the list in the legacy branch below.
                JsonObject.WriteByteBson(this, writer, false, 4);
            }
            else if (version > JsonSizeV7)
            {
                JsonObject.WriteBson(this, writer, false, 4);
            }
            else if (version == JsonSizeV7)
            {
                // Exactly at JsonSizeV7 the argument is 3, and below it the argument is 2. Read
                // passes no such argument to ReadBson, so that side does not use this choice.
                JsonObject.WriteBson(this, writer, false, 3);
            }
            else
            {
                JsonObject.WriteBson(this, writer, false, 2);
            }
            // Above 33 an end-of-record marker follows the BSON payload, and Read consumes one
            // under the same condition, so the two thresholds must stay equal.
            if (version > 33)
            {
                BinaryFileUtility.WriteEndOfRecord(writer); // side-step BaseVersionedData writing placeholder
            }
            // Returning here skips the legacy end-of-record write at the bottom. Records of
            // versions 31 to 33 therefore end right after the BSON payload, with no marker at all.
            return;
        }

        // The legacy layout starts here. The width of each write comes from the field's type, and
        // Read expects them in this order: an Int64 test id, then one byte each for test version
        // and group number.
        writer.Write(_testId);
        writer.Write(_testVersion);
        writer.Write(_groupNumber);
        // A constant true fills the slot for the override flag. Read reads this Boolean and
        // discards it, so the slot must stay to keep later fields aligned.
        writer.Write(true); //_isOverrideAllowed
        // From version 12 the test flags are stored in full 64 bits. Earlier versions cast to
        // Int32, which keeps only the low 32 bits, and Read mirrors this with ReadInt32.
        if (version > 11)
        {
            writer.Write(_testBitFlags);
        }
        else
        {
            writer.Write((Int32)_testBitFlags);
        }
        // The monitor type flags widen the same way, but at version 20. For example, a value of
        // 0x1_0000_0001 is stored as 1 in a version 19 record.
        if (version > 19)
        {
            writer.Write(_monitorTypeBitFlags);
        }
        else
        {
            writer.Write((Int32)_monitorTypeBitFlags);
        }

        // Read expects an Int16 location id, an Int32 division id and an Int64 instantaneous id,
        // so changing any of these field types changes the layout.
        writer.Write(_syntheticLocationId);
        writer.Write(_divisionId);
        writer.Write(_instantaneousId);
        // The URL and post data use the VarString2 encoding, while the user name below uses
        // VarString1. Read must use the same variant for each field.
        BinaryFileUtility.WriteVarString2(writer, _url);
        BinaryFileUtility.WriteVarString2(writer, _requestPostData);
        BinaryFileUtility.WriteDateTime(writer, _reportWindowTime);
        BinaryFileUtility.WriteDateTime(writer, _creationTime);
        // The HTTP method and authentication method ids are read back as single bytes.
        writer.Write(_httpMethodTypeId);
        writer.Write(_authenticationMethodTypeId);
        // Above JsonSizeV5 a Boolean says which form follows: encrypted bytes from EncryptUserName
        // or the plain string. At or below that version only the plain string is written, and Read
        // then sets the flag to false.
        if (version > JsonSizeV5)
        {
            writer.Write(_hasEncryptedUserName);
            if (_hasEncryptedUserName)
            {
                // The encrypted form is produced on each write, and Read turns it back into text
                // with DecryptBytes after the password fields.
                BinaryFileUtility.WriteVarBinary1(writer, EncryptUserName());
            }
            else
            {
                BinaryFileUtility.WriteVarString1(writer, _authenticationUserName);
            }
        }
        else
        {
            BinaryFileUtility.WriteVarString1(writer, _authenticationUserName);
        }
        // The password and its key are written as raw byte blocks in this order. Read decrypts the
        // user name only after both have been consumed.
        BinaryFileUtility.WriteVarBinary1(writer, _authenticationPassword);
        // encryption key
        BinaryFileUtility.WriteVarBinary1(writer, _authenticationPasswordKey);

        // From version 9 the three lists are each written as a one-byte count followed by each
        // item's own WriteForSyntheticNodeTest, which also receives the version. Transaction steps
        // have no place in this form, and Read sets them to null.
        if (version > 8)
        {
            // The count properties return a Byte, and the loop indexes the list directly. Whenever
            // the count is above zero, the list must hold at least that many items.
            Byte list_size = CountAlertGroupItems;
            writer.Write(list_size);
            for (Byte i = 0; i < list_size; ++i)
            {
                _listAlertGroupItems[i].WriteForSyntheticNodeTest(writer, version);
            }

            list_size = CountRequestHeaders;
            writer.Write(list_size);
            for (Byte i = 0; i < list_size; ++i)
            {
                _listRequestHeaders[i].WriteForSyntheticNodeTest(writer, version);
            }

            list_size = CountCustomTestDataElements;
            writer.Write(list_size);
            for (Byte i = 0; i < list_size; ++i)
            {
                _listCustomTestDataElements[i].WriteForSyntheticNodeTest(writer, version);
            }
        }
        else
        {
            // Versions up to 8 use the generic collection writer for all four lists, transaction
            // steps included, in this order. Read uses ReadList1 in the same order.
            BinaryFileUtility.WriteCollection1<SyntheticNodeTestTransactionStep>(writer, _listTransactionSteps);
            BinaryFileUtility.WriteCollection1<FeederAlertGroupItem>(writer, _listAlertGroupItems);
            BinaryFileUtility.WriteCollection1<FeederAssociatedRequestHeaderFlyweight>(writer, _listRequestHeaders);
            BinaryFileUtility.WriteCollection1<FeederCustomTestDataElementFlyweight>(writer, _listCustomTestDataElements);
        }

        // From here each version adds fields inside the previous check, so a record of version N
        // holds every field added up to N. For example, version 5 stops after the ping override
        // and writes no DNS query type.
        if (version > 1)
        {
            writer.Write(_testTypeId);

            if (version > 2)
            {
                writer.Write(_ftpTestBitFlags);
                writer.Write(_ftpTestUploadFileSize);

                if (version > 3)
                {
                    writer.Write(_captureSnapshotFilmStripFreq);

                    if (version > 4)
                    {
                        BinaryFileUtility.WriteVarString1(writer, _pingOverride);

                        if (version > 5)
                        {
                            writer.Write(_dnsQueryTypeId);

                            if (version > 6)
                            {
                                // Enums are narrowed to a byte here and cast back on read, so
                                // their values must fit in 0 to 255 to round-trip.
                                writer.Write((Byte)_apiPostUrlRealTimeFormatType);
                                BinaryFileUtility.WriteVarString2(writer, _apiPostUrlRealTime);
                                writer.Write((Byte)_divisionParentType);
                                writer.Write(_divisionParentId);
                                BinaryFileUtility.WriteVarString1(writer, _testName);

                                // The API summary alert list follows the same switch as the lists
                                // above. It uses count-prefixed items from version 9, and the
                                // generic collection writer for versions 7 and 8.
                                if (version > 8)
                                {
                                    Byte list_size = CountApiRealTimeSummaryAlertGroupItems;
                                    writer.Write(list_size);
                                    for (Byte i = 0; i < list_size; ++i)
                                    {
                                        _listApiRealTimeSummaryAlertGroupItems[i].WriteForSyntheticNodeTest(
                                                writer, version);
                                    }
                                }
                                else
                                {
                                    BinaryFileUtility
                                            .WriteCollection1<FeederAlertGroupItem>(writer,
                                                                                    _listApiRealTimeSummaryAlertGroupItems);
                                }

                                // The user agent type starts at version 8. The mini HAR log then
                                // takes one of two forms: a presence flag plus its own writer from
                                // version 9, or WriteObject for version 8 only (the else branch
                                // further down).
                                if (version > 7)
                                {
                                    writer.Write((Byte)_emulatedPlusUserAgentType);

                                    if (version > 8)
                                    {
                                        // A null log is stored as a single false, and on that flag
                                        // Read creates no MiniHarLog.
                                        Boolean hasMiniHarLog = _miniHarLog != null;
                                        writer.Write(hasMiniHarLog);

                                        if (hasMiniHarLog)
                                        {
                                            _miniHarLog.WriteForSyntheticNodeTest(writer);
                                        }

                                        if (version > 9)
                                        {
                                            writer.Write((Byte)_requestPostDataFormatType);
                                            BinaryFileUtility.WriteVarString1(writer, _additionalConfigurationData);

                                            if (version > 10)
                                            {
                                                // Width and height are read back as Int16, so both
                                                // fields must keep that width.
                                                writer.Write(_width);
                                                writer.Write(_height);

                                                if (version > 12)
                                                {
                                                    // From version 13 the actual runtime, its span
                                                    // offset and an Int32 run frequency follow, in that
                                                    // order.
                                                    BinaryFileUtility.WriteDateTime(writer, _actualRuntime);
                                                    BinaryFileUtility.WriteTimeSpan(writer, _actualRuntimeSpanOffset);
                                                    writer.Write(_runMinutesFrequency);

                                                    if (version > 13)
                                                    {
                                                        // Each division insight dictionary is stored as a
                                                        // one-byte count followed by key and Int32 value
                                                        // pairs. With a count of zero only the count byte is
                                                        // written.
                                                        Byte dictionary_size = CountDivisionInsightIndicators;
                                                        writer.Write(dictionary_size);
                                                        if (0 < dictionary_size)
                                                        {
                                                            foreach (KeyValuePair<String, Int32> kvp in
                                                                    _dictionaryDivisionInsightIndicators)
                                                            {
                                                                BinaryFileUtility.WriteVarString1(writer, kvp.Key);
                                                                writer.Write(kvp.Value);
                                                            }
                                                        }

                                                        // Tracepoints use the same count-then-pairs layout
                                                        // right after the indicators.
                                                        dictionary_size = CountDivisionInsightTracepoints;
                                                        writer.Write(dictionary_size);
                                                        if (0 < dictionary_size)
                                                        {
                                                            foreach (KeyValuePair<String, Int32> kvp in
                                                                    _dictionaryDivisionInsightTracepoints)
                                                            {
                                                                BinaryFileUtility.WriteVarString1(writer, kvp.Key);
                                                                writer.Write(kvp.Value);
                                                            }
                                                        }

                                                        // Ping attempts and buffer size are read back as
                                                        // Int16 values.
                                                        writer.Write(_pingAttempts);
                                                        writer.Write(_pingBufferSize);

                                                        if (version > 14)
                                                        {
                                                            BinaryFileUtility.WriteDateTime(writer, _expectedRuntime);

                                                            if (version > 16)
                                                            {
                                                                // Version 16 adds no field of its own, so a version
                                                                // 16 record ends its chain right after the expected
                                                                // runtime.
                                                                writer.Write(_waitForNoRequestOverride);

                                                                if (version > 17)
                                                                {
                                                                    // The certificate is written through the
                                                                    // CertificateData property with the VarBinary4
                                                                    // variant, not the VarBinary1 form used for the
                                                                    // credentials.
                                                                    BinaryFileUtility.WriteVarBinary4(writer, CertificateData);

                                                                    if (version > 20)
                                                                    {
                                                                        writer.Write(_maxStepRuntimeSecOverride);

                                                                        if (version > 21)
                                                                        {
                                                                            // Only the value of each file reference is written,
                                                                            // never the dictionary key. Read rebuilds each key
                                                                            // from the value's ReferenceName.
                                                                            dictionary_size = CountFileReferences;
                                                                            writer.Write(dictionary_size);
                                                                            if (0 < dictionary_size)
                                                                            {
                                                                                foreach (KeyValuePair<String, FeederFileReference> kvp in
                                                                                        _dictionaryFileReferences)
                                                                                {
                                                                                    kvp.Value.Write(writer);
                                                                                }
                                                                            }

                                                                            // The remaining levels are gated by the JsonSize
                                                                            // constants and by 29, not by plain numbers. They
                                                                            // still nest, so each field also needs every outer
                                                                            // check to pass.
                                                                            if (version > JsonSizeV2)
                                                                            {
                                                                                writer.Write(_apiPostUrlRealTimeNumOfAttemptsBeforeAlert);

                                                                                if (version > JsonSizeV4)
                                                                                {
                                                                                    BinaryFileUtility.WriteVarString2(writer, _customizedFormatData);

                                                                                    if (version > JsonSizeV6)
                                                                                    {
                                                                                        writer.Write(_isUsingCloudStorageOverride);

                                                                                        // From version 30 the self zone pattern, its
                                                                                        // regex-format flag and the Int32 regex flags close
                                                                                        // the legacy field list. Version 30 is the last
                                                                                        // version to reach this point, because 31 and above
                                                                                        // returned earlier.
                                                                                        if (version > 29)
                                                                                        {
                                                                                            BinaryFileUtility
                                                                                                    .WriteVarString2(writer, _selfZonePattern);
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
                                        // Reached only at version 8 exactly, where the log goes
                                        // through the generic object writer with no separate
                                        // presence flag written here.
                                        BinaryFileUtility.WriteObject(writer, _miniHarLog);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        // Every legacy record, version 30 and below, ends with this marker, and Read consumes it
        // last.
        BinaryFileUtility.WriteEndOfRecord(writer);
    }

    /// <summary>
    /// Reads the data members for this instance from the binary reader.
    /// </summary>
    /// <param name="reader">The <see cref="BinaryReader"/> to read from.</param>
    public override void Read(BinaryReader reader)
    {
        // The base part is read first, matching its position in Write, and Version is read only
        // after it.
        base.Read(reader);

        // The branch conditions below mirror Write exactly. Any mismatch shifts every field read
        // after it.
        byte version = Version;

        // Above 30 the BSON helper fills this object directly, and the method returns before
        // ClearLight, which therefore runs only on the legacy path.
        if (version > 30)
        {
            if (version > 37)
            {
                // Above 37 the byte-oriented reader pairs with WriteByteBson. Versions 31 to 37
                // use ReadBson, which gets no JsonSizeV7-based argument.
                JsonObject.ReadByteBson(this, reader, false);
            }
            else
            {
                JsonObject.ReadBson(this, reader, false);
            }
            // The marker is read only above 33, as in Write. Records of versions 31 to 33 have
            // none.
            if (version > 33)
            {
                BinaryFileUtility.ReadEndOfRecord(reader); // side-step BaseVersionedData writing placeholder
            }
            return;
        }

        // A scratch key shared by both division insight dictionaries. It is overwritten for every
        // entry read.
        String stringKey = null;
        // Runs before any legacy field is filled.
        ClearLight();

        _testId = reader.ReadInt64();
        _testVersion = reader.ReadByte();
        _groupNumber = reader.ReadByte(); //_isOverrideAllowed = 
        // Consumes the override slot that Write always fills with true. The value is discarded.
        reader.ReadBoolean();
        // From version 12 the flags are stored in 64 bits. Older records hold an Int32 that widens
        // into the Int64 field with sign extension, so a stored -1 becomes a value with all 64
        // bits set.
        if (version > 11)
        {
            _testBitFlags = reader.ReadInt64();
        }
        else
        {
            _testBitFlags = reader.ReadInt32();
        }
        // The monitor flags follow the same rule, but the 64-bit form starts at version 20.
        if (version > 19)
        {
            _monitorTypeBitFlags = reader.ReadInt64();
        }
        else
        {
            _monitorTypeBitFlags = reader.ReadInt32();
        }

        // These widths must match the field types Write uses: Int16, Int32 and Int64.
        _syntheticLocationId = reader.ReadInt16();
        _divisionId = reader.ReadInt32();
        _instantaneousId = reader.ReadInt64();
        // The URL and post data use VarString2, as on the write side.
        BinaryFileUtility.ReadVarString2(reader, ref _url);
        BinaryFileUtility.ReadVarString2(reader, ref _requestPostData);
        BinaryFileUtility.ReadDateTime(reader, ref _reportWindowTime);
        BinaryFileUtility.ReadDateTime(reader, ref _creationTime);
        _httpMethodTypeId = reader.ReadByte();
        _authenticationMethodTypeId = reader.ReadByte();
        // Holds the encrypted user name until the password and key have been read. It stays null
        // when the name is plain.
        Byte[] userNameEncrypted = null;
        // Mirrors Write. At or below JsonSizeV5 the name is always plain, and the flag is forced
        // to false.
        if (version > JsonSizeV5)
        {
            _hasEncryptedUserName = reader.ReadBoolean();
            if (_hasEncryptedUserName)
            {
                BinaryFileUtility.ReadVarBinary1(reader, ref userNameEncrypted, true);
            }
            else
            {
                BinaryFileUtility.ReadVarString1(reader, ref _authenticationUserName);
            }
        }
        else
        {
            BinaryFileUtility.ReadVarString1(reader, ref _authenticationUserName);
            _hasEncryptedUserName = false;
        }
        // The password and key are read as byte blocks in the order Write stored them.
        BinaryFileUtility.ReadVarBinary1(reader, ref _authenticationPassword, true);
        // encryption key
        BinaryFileUtility.ReadVarBinary1(reader, ref _authenticationPasswordKey, true);
        // Decryption runs only after both password fields are read. If the flag is set but no
        // bytes were returned, this method does not assign the user name.
        if (_hasEncryptedUserName && userNameEncrypted != null)
        {
            _authenticationUserName = DecryptBytes(userNameEncrypted);
        }

        // From version 9 each list is rebuilt from a one-byte count, and a zero count leaves the
        // field null. Transaction steps are not in this layout, so they are cleared.
        if (version > 8)
        {
            _listTransactionSteps = null;

            _listAlertGroupItems = null;
            Byte list_size = reader.ReadByte();
            if (0 < list_size)
            {
                _listAlertGroupItems = new List<FeederAlertGroupItem>(list_size);
                for (Byte i = 0; i < list_size; ++i)
                {
                    // Each item starts empty and fills itself through ReadForSyntheticNodeTest,
                    // which receives the record version as on the write side.
                    FeederAlertGroupItem dataObject = new FeederAlertGroupItem();
                    dataObject.ReadForSyntheticNodeTest(reader, version);
                    _listAlertGroupItems.Add(dataObject);
                }
            }

            _listRequestHeaders = null;
            list_size = reader.ReadByte();
            if (0 < list_size)
            {
                _listRequestHeaders = new List<FeederAssociatedRequestHeaderFlyweight>(list_size);
                for (Byte i = 0; i < list_size; ++i)
                {
                    FeederAssociatedRequestHeaderFlyweight dataObject = new FeederAssociatedRequestHeaderFlyweight();
                    dataObject.ReadForSyntheticNodeTest(reader, version);
                    _listRequestHeaders.Add(dataObject);
                }
            }

            _listCustomTestDataElements = null;
            list_size = reader.ReadByte();
            if (0 < list_size)
            {
                _listCustomTestDataElements = new List<FeederCustomTestDataElementFlyweight>(list_size);
                for (Byte i = 0; i < list_size; ++i)
                {
                    FeederCustomTestDataElementFlyweight dataObject = new FeederCustomTestDataElementFlyweight();
                    dataObject.ReadForSyntheticNodeTest(reader, version);
                    _listCustomTestDataElements.Add(dataObject);
                }
            }
        }
        else
        {
            // Versions up to 8 read the four lists with ReadList1, in Write's order.
            BinaryFileUtility.ReadList1<SyntheticNodeTestTransactionStep>(reader, ref _listTransactionSteps);
            BinaryFileUtility.ReadList1<FeederAlertGroupItem>(reader, ref _listAlertGroupItems);
            BinaryFileUtility.ReadList1<FeederAssociatedRequestHeaderFlyweight>(reader, ref _listRequestHeaders);
            BinaryFileUtility.ReadList1<FeederCustomTestDataElementFlyweight>(reader, ref _listCustomTestDataElements);
        }

        // The nested checks mirror Write. Each level reads only the fields that exist for this
        // record's version, and this chain does not touch the fields of later levels.
        if (version > 1)
        {
            // TestTypeId, FtpTestUploadFileSize and CaptureSnapshotFilmStripFreq are assigned
            // through their properties rather than their fields, unlike the values around them.
            TestTypeId = reader.ReadByte();

            if (version > 2)
            {
                _ftpTestBitFlags = reader.ReadInt32();
                FtpTestUploadFileSize = reader.ReadInt32();

                if (version > 3)
                {
                    CaptureSnapshotFilmStripFreq = reader.ReadInt16();

                    if (version > 4)
                    {
                        BinaryFileUtility.ReadVarString1(reader, ref _pingOverride);

                        if (version > 5)
                        {
                            // The DNS query type is read back as UInt16.
                            _dnsQueryTypeId = reader.ReadUInt16();

                            if (version > 6)
                            {
                                // Enum bytes are cast back without a range check, so a byte with
                                // no named member yields that numeric enum value.
                                _apiPostUrlRealTimeFormatType = (AvailableApiPostFormatType) reader.ReadByte();
                                BinaryFileUtility.ReadVarString2(reader, ref _apiPostUrlRealTime);
                                _divisionParentType = (AvailableObjectType) reader.ReadByte();
                                _divisionParentId = reader.ReadInt64();
                                BinaryFileUtility.ReadVarString1(reader, ref _testName);

                                if (version > 8)
                                {
                                    // API summary alerts are count-prefixed from version 9, while
                                    // versions 7 and 8 use ReadList1.
                                    Byte list_size = reader.ReadByte();
                                    if (0 < list_size)
                                    {
                                        _listApiRealTimeSummaryAlertGroupItems =
                                                new List<FeederAlertGroupItem>(list_size);
                                        for (Byte i = 0; i < list_size; ++i)
                                        {
                                            FeederAlertGroupItem dataObject = new FeederAlertGroupItem();
                                            dataObject.ReadForSyntheticNodeTest(reader, version);
                                            _listApiRealTimeSummaryAlertGroupItems.Add(dataObject);
                                        }
                                    }
                                }
                                else
                                {
                                    BinaryFileUtility
                                            .ReadList1<FeederAlertGroupItem>(reader,
                                                                             ref _listApiRealTimeSummaryAlertGroupItems);
                                }

                                if (version > 7)
                                {
                                    // The user agent type exists from version 8.
                                    _emulatedPlusUserAgentType = (AvailableUserAgentType) reader.ReadByte();

                                    if (version > 8)
                                    {
                                        // The presence flag written by Write. When it is false, no
                                        // MiniHarLog is created.
                                        Boolean hasMiniHarLog = reader.ReadBoolean();
                                        if (hasMiniHarLog)
                                        {
                                            _miniHarLog = new MiniHarLog();
                                            _miniHarLog.ReadForSyntheticNodeTest(reader);
                                        }

                                        if (version > 9)
                                        {
                                            _requestPostDataFormatType = (AvailableTextFormatType) reader.ReadByte();
                                            BinaryFileUtility
                                                    .ReadVarString1(reader, ref _additionalConfigurationData);

                                            if (version > 10)
                                            {
                                                _width = reader.ReadInt16();
                                                _height = reader.ReadInt16();

                                                if (version > 12)
                                                {
                                                    BinaryFileUtility.ReadDateTime(reader, ref _actualRuntime);
                                                    BinaryFileUtility
                                                            .ReadTimeSpan(reader, ref _actualRuntimeSpanOffset);
                                                    _runMinutesFrequency = reader.ReadInt32();

                                                    if (version > 13)
                                                    {
                                                        // A capacity of 1 plus twice the count leaves room
                                                        // beyond the entries, so 5 entries give a capacity
                                                        // of 11. A repeated key overwrites the earlier value
                                                        // through the indexer instead of throwing.
                                                        Byte dictionary_size = reader.ReadByte();
                                                        if (0 < dictionary_size)
                                                        {
                                                            _dictionaryDivisionInsightIndicators =
                                                                    new Dictionary<String, Int32>(1 +
                                                                                                  (dictionary_size << 1));
                                                            for (Byte i = 0; i < dictionary_size; ++i)
                                                            {
                                                                BinaryFileUtility
                                                                        .ReadVarString1(reader, ref stringKey);
                                                                _dictionaryDivisionInsightIndicators[stringKey] =
                                                                        reader.ReadInt32();
                                                            }
                                                        }

                                                        // Tracepoints use the same layout and reuse
                                                        // stringKey.
                                                        dictionary_size = reader.ReadByte();
                                                        if (0 < dictionary_size)
                                                        {
                                                            _dictionaryDivisionInsightTracepoints =
                                                                    new Dictionary<String, Int32>(1 +
                                                                                                  (dictionary_size << 1));
                                                            for (Byte i = 0; i < dictionary_size; ++i)
                                                            {
                                                                BinaryFileUtility
                                                                        .ReadVarString1(reader, ref stringKey);
                                                                _dictionaryDivisionInsightTracepoints[stringKey] =
                                                                        reader.ReadInt32();
                                                            }
                                                        }

                                                        _pingAttempts = reader.ReadInt16();
                                                        _pingBufferSize = reader.ReadInt16();

                                                        if (version > 14)
                                                        {
                                                            // The expected runtime exists from version 15. A
                                                            // version 16 record stops after it, because the next
                                                            // field starts at 17.
                                                            BinaryFileUtility.ReadDateTime(reader, ref _expectedRuntime);

                                                            if (version > 16)
                                                            {
                                                                _waitForNoRequestOverride = reader.ReadInt16();

                                                                if (version > 17)
                                                                {
                                                                    // A property cannot be passed by ref, so the
                                                                    // certificate is read into a local seeded from
                                                                    // CertificateData and then assigned back through the
                                                                    // property.
                                                                    Byte[] certificateData = CertificateData;
                                                                    BinaryFileUtility.ReadVarBinary4(reader,
                                                                            ref certificateData, true);
                                                                    CertificateData = certificateData;

                                                                    if (version > 20)
                                                                    {
                                                                        // Versions 18 to 20 end after the certificate, since
                                                                        // this field starts at 21.
                                                                        _maxStepRuntimeSecOverride = reader.ReadInt16();

                                                                        if (version > 21)
                                                                        {
                                                                            // File references carry their own name. Each one is
                                                                            // read whole and stored under its ReferenceName, so
                                                                            // duplicate names keep only the last one read.
                                                                            dictionary_size = reader.ReadByte();
                                                                            if (0 < dictionary_size)
                                                                            {
                                                                                _dictionaryFileReferences =
                                                                                        new Dictionary<String,
                                                                                                FeederFileReference>(
                                                                                                1 +
                                                                                                (dictionary_size << 1));
                                                                                for (Byte i = 0; i < dictionary_size; ++i)
                                                                                {
                                                                                    FeederFileReference kvp =
                                                                                            new FeederFileReference();
                                                                                    kvp.Read(reader);
                                                                                    _dictionaryFileReferences[
                                                                                            kvp.ReferenceName] = kvp;
                                                                                }
                                                                            }

                                                                            // Mirrors Write's JsonSize-gated chain, with each
                                                                            // level inside the one before.
                                                                            if (version > JsonSizeV2)
                                                                            {
                                                                                _apiPostUrlRealTimeNumOfAttemptsBeforeAlert
                                                                                        = reader.ReadByte();

                                                                                if (version > JsonSizeV4)
                                                                                {
                                                                                    BinaryFileUtility.ReadVarString2(reader,
                                                                                        ref _customizedFormatData);

                                                                                    if (version > JsonSizeV6)
                                                                                    {
                                                                                        _isUsingCloudStorageOverride =
                                                                                                reader.ReadBoolean();

                                                                                        if (version > 29)
                                                                                        {
                                                                                            // The pattern goes through a local and then the
                                                                                            // SelfZonePattern property, because a property can't
                                                                                            // be passed by ref. The regex-format flag and the
                                                                                            // Int32 regex flags follow.
                                                                                            String tempZonePattern =
                                                                                                    null;
                                                                                            BinaryFileUtility
                                                                                                   .ReadVarString2(
                                                                                                           reader,
                                                                                                           ref tempZonePattern
                                                                                                   );
                                                                                            SelfZonePattern =
                                                                                                    tempZonePattern;
                                                                                            _isSelfZonePatternInRegexFormat =
                                                                                                    reader.ReadBoolean();
                                                                                            _selfZoneRegexFlags =
                                                                                                    reader.ReadInt32();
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
                                        // Reached only at version 8. The log is read with the
                                        // generic object reader, matching WriteObject in Write.
                                        BinaryFileUtility.ReadObject<MiniHarLog>(reader, ref _miniHarLog, false);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        // Consumes the marker that every legacy record ends with.
        BinaryFileUtility.ReadEndOfRecord(reader);
    }

#endregion
}
