/*
 * Extends the ServiceIsDownIncident record with a fixed binary layout, copy construction,
 * member-wise equality and randomization for bulk database loading. Write appends the incident
 * fields after the base record and closes with an end-of-record marker. Read must consume the same
 * fields in the same order and widths. A null ResolvedAt is carried as DateTime.MinValue and
 * turned back into null on read. Randomize fills the record through the base and then resets four
 * fields to their defaults.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.DataObjectsEF;
using IDataContract = MivoRia.Common.Core.IO.DataContract.IDataContract;



namespace MivoRia.Hawk.Common.BackEndDataObjects.DbBulk;


public class ServiceIsDownIncidentData : ServiceIsDownIncident,
                                          IBinaryReaderWriter,
                                          ICloneable,
                                          IEquatable<ServiceIsDownIncidentData>,
                                          IRandomize
{
    #region Class-unique members

    public const  string                      ClassName = nameof(ServiceIsDownIncidentData);
    #endregion



    #region Constructor(s)
    public ServiceIsDownIncidentData() { }

    public ServiceIsDownIncidentData(ServiceIsDownIncidentData other)
    {
        // The member copy is delegated to ObjectUtility.AutoMemberClone, so new members are picked
        // up without editing this constructor.
        ObjectUtility.AutoMemberClone(this, other);
    }

    public override Object Clone() => new ServiceIsDownIncidentData(this);

    #endregion



    #region Binary Writer/Reader

    public override void Write(BinaryWriter writer)
    {
        base.Write(writer);
        // Do not change the order of writes and reads.
        writer.Write(IncidentId);
        // Read consumes this value with ReadByte, so the written width and the read width must
        // stay matched for the following fields to line up.
        writer.Write(IncidentTypeId);
        BinaryFileUtility.WriteVarString2(writer,  ComponentsAffected);
        BinaryFileUtility.WriteDateTime  (writer,  CreatedAt);
        // DateTime.MinValue stands in for "not resolved". A real MinValue timestamp would
        // therefore come back as null.
        BinaryFileUtility.WriteDateTime  (writer,  ResolvedAt ?? DateTime.MinValue);
        BinaryFileUtility.WriteDateTime  (writer,  UpdatedAt);
        BinaryFileUtility.WriteVarString2(writer,  ServiceName);
        writer.Write(IncidentStatusId);
        writer.Write(IsUserGenerated);
        writer.Write(IsResolved);
        BinaryFileUtility.WriteVarString2(writer,  Description);
        BinaryFileUtility.WriteVarString2(writer,  Title);
        BinaryFileUtility.WriteVarString2(writer,  Url);
        BinaryFileUtility.WriteVarString2(writer,  IsDownUrl);
        BinaryFileUtility.WriteVarString2(writer,  ServiceStatusUrl);
         
        // The end-of-record marker is checked by ReadEndOfRecord, so extra or missing fields
        // surface at the record boundary.
        BinaryFileUtility.WriteEndOfRecord(writer);

    }

    public override void Read(BinaryReader reader)
    {
        base.Read(reader);
        
        IncidentId      = reader.ReadInt32();
        IncidentTypeId  = reader.ReadByte();
        
        String value = null;
        BinaryFileUtility.ReadVarString2(reader, out value);
        ComponentsAffected = value;
        CreatedAt        = BinaryFileUtility.ReadDateTime(reader);
        var resolvedTime = BinaryFileUtility.ReadDateTime(reader);
        // Reverses the sentinel written in Write.
        ResolvedAt       = resolvedTime == DateTime.MinValue ? (DateTime?) null : resolvedTime;
        UpdatedAt        = BinaryFileUtility.ReadDateTime(reader);
        BinaryFileUtility.ReadVarString2(reader, out value);
        ServiceName = value;
        IncidentStatusId = reader.ReadByte();
        IsUserGenerated  = reader.ReadBoolean();
        IsResolved       = reader.ReadBoolean();
        BinaryFileUtility.ReadVarString2(reader, out value);
        Description = value;
        BinaryFileUtility.ReadVarString2(reader, out value);
        Title = value;
        BinaryFileUtility.ReadVarString2(reader, out value);
        Url = value;
        BinaryFileUtility.ReadVarString2(reader, out value);
        IsDownUrl = value;
        BinaryFileUtility.ReadVarString2(reader, out value);
        ServiceStatusUrl = value;

        BinaryFileUtility.ReadEndOfRecord(reader);

    }

    #endregion



    #region Equals

    public bool Equals(ServiceIsDownIncidentData other) => ObjectUtility.AutoMemberEquals(this, other);

    #endregion



    #region IRandomize

    public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
    {
        base.Randomize(parameters);
        // After the base randomization, Id, StatusTypeId, ChangeDate and CreateDate are set back
        // to zero or MinValue, so randomized instances leave these fields at their defaults.
        Id             = 0;
        StatusTypeId = 0;
        ChangeDate = DateTime.MinValue;
        CreateDate = DateTime.MinValue;

    }
    #endregion

}
