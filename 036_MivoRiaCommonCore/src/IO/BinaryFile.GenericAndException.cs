using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Xml.Serialization;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.IO
{
  #region ********************************** - public class BinaryFileException : BaseFileException  ****************
    ///<summary>
    ///Represents an exception related to access/processing of an Binary File which is related to a Mivoria External entity e.g. Mapping file i.e. '*.map', Transaction file i.e. '*.tranbin' e.t.c.
    ///</summary>
    [Serializable]
    public class BinaryFileException: BaseFileException
    {
    #region ********************************** - Constructor  ****************
      ///<summary>Constructor to create an instance of the <see cref="BinaryFileException"/> class.</summary>
      public BinaryFileException()            { }
      public BinaryFileException(string msg) : base(msg)          { }
      public BinaryFileException(string msg
                                , Exception innerEx) : base(msg, innerEx){ }
    #endregion
    }
  #endregion //********************************** - public class BinaryFileException : BaseFileException  ****************

  #region ********************************** - public class BinaryFile<THeader, TData> : BinaryFile  ****************
    ///<summary>
    ///Represents an single mivoria file that comes with a defined '*.cp' container header, data section, and subsequest message header e.g. transaction file i.e. '*.tranbin'.
    ///</summary>
    ///<typeparam name="THeader">The type of the descriptor header Binary object.</typeparam>
    ///<typeparam name="TData">The type of the data section Binary object.</typeparam>
    public class BinaryFile<THeader, TData>: BinaryFile
      where THeader : IBinaryReaderWriter
      where TData : IBinaryReaderWriter
  {
    #region ********************************** - Properties  ****************

      ///<summary>
      ///Gets the <see cref="BinaryFile.Data"/> of the file after casting as the generic typed '<i>TData</i>' object.
      ///</summary>
      public TData DataObject { get { return (TData)Data;} }
    ///<summary>
    ///Gets the <see cref="BinaryFile.Header"/>  of the file after casting as the generic typed '<i>THeader</i>' object.
    ///</summary>
    public THeader HeaderObject { get { return (THeader)Header;} }
    ///<summary>
    ///Sets the container message data content for the <see cref="BinaryFile{THeader,TData}"/>  object.
    ///<para>Throws an exception of type <see cref="BinaryFileException"/> when the '<i>TData</i>' object being set is not of the correct type.</para>
    ///</summary>
    public override object Data
    {
      get{return base.Data;}
      // All assignments through this class pass through this setter, so a value stored by this
      // setter is either null or a TData and the cast in DataObject cannot fail for it.
      set
      {
        // Null is always allowed and clears the data section. Only non-null values are type
        // checked.
        if(value!=null)
        {
          // The type check runs before anything is assigned, so a rejected value leaves the
          // current Data unchanged. Any subtype of TData is accepted.
          if(value is TData) base.Data = value;
          else
          throw new BinaryFileException(string.Format(CultureInfo.InvariantCulture, "The 'BinaryFile<{0},{1}>.Data' property must be set to a '{1}' object.", typeof(THeader).Name, typeof(TData).Name));            
        }
        else
        base.Data = null;
      }
    }
    ///<summary>
    ///Sets the custom defined header sub-message content for the <see cref="BinaryFile{THeader,TData}"/> object.
    ///<para>Throws an exception of type <see cref="BinaryFileException"/>  when the '<i>THeader</i>' object being set is not of the correct type.</para>
    ///</summary>
    public override object Header
    {
      get{return base.Header;}
      // All assignments through this class pass through this setter, so a value stored by this
      // setter is either null or a THeader and the cast in HeaderObject cannot fail for it.
      set
      {
        // Null is always allowed and clears the header section. Only non-null values must be
        // THeader.
        if(value!=null)
        {
          // This mirrors the Data setter. A rejected value leaves the current Header unchanged,
          // and the message names THeader through placeholder {0}.
          if(value is THeader) base.Header = value;
          else
          throw new BinaryFileException(string.Format(CultureInfo.InvariantCulture, "The 'BinaryFile<{0},{1}>.Header' property must be set to a '{0}' object.", typeof(THeader).Name, typeof(TData).Name));
        }
        else
        base.Header = null;
      }
    }
    #endregion

    #region ********************************** - Constructors  ****************

    ///<summary>
    ///Constructor to create a defaulted instance of the <see cref="BinaryFile{THeader,TData}"/> class. 
    ///It will have all its associated <see cref="Data"/> and <see cref="Header"/> data initialized to null.
    ///<para>Its default <see cref="Name"/> will be 'null' and <see cref="IsCompressed"/> indicator will be 'false'.</para>
    ///</summary>
    public BinaryFile():base(){}
    ///<summary>
    ///Constructor to create an instance of <see cref="BinaryFile{THeader,TData}"/> taking the <paramref name="name"/> of the file.
    ///The <see cref="Data"/> and <see cref="Header"/> data will intially be initialized to null.
    ///<para>The <see cref="IsCompressed"/> indicator will be 'false'.</para>
    ///</summary>
    ///<param name="name">The fully qualified name of the file.</param>
    public BinaryFile(string name):base(name){}
    ///<summary>
    ///Constructor to create an instance of <see cref="BinaryFile{THeader,TData}"/> taking the <paramref name="name"/>  of file and loads it, and if required will decompress the same into the memory for access.
    ///The <see cref="Data"/> and <see cref="Header"/> data will intially be initialized to null.
    ///</summary>
    ///<param name="name">The fully qualified name of the file.</param>
    ///<param name="isCompressed">If 'true' the named file is compressed.</param>
    public BinaryFile(string name, bool isCompressed):base(name, isCompressed){}
    ///<summary>
    ///Constructor to create an  instance of <see cref="BinaryFile{THeader,TData}"/>  taking the <paramref name="name"/> of the file, 
    ///reads whether the file is <paramref name="isCompressed"/> or not and inits its <see cref="Data"/> object with the given data instance.
    ///The <see cref="Header"/> object will be initialized as null.
    ///<para>No attempt is made to read in the current <see cref="Data"/> from the file.</para>
    ///</summary>
    ///<param name="name">The fully qualified name of the file.</param>
    ///<param name="isCompressed">If 'true' the named file is compressed.</param>
    ///<param name="data">An exisiting data object to be used in <see cref="BinaryFile.Data"/>.</param>
    public BinaryFile(string name, bool isCompressed, TData data):base(name, isCompressed, data, (IBinaryReaderWriter)null){}
    ///<summary>
    ///Constructor to create an  instance of <see cref="BinaryFile{THeader,TData}"/>,  taking the <paramref name="name"/> of the file, 
    ///reads whether the file is <paramref name="isCompressed"/> or not and inits its <see cref="Data"/> and  with the given <paramref name="data"/>  and  <paramref name="header"/> instances respectively.
    ///<para>No attempt is made to read in the current <see cref="Data"/> from the file.</para>
    ///</summary>
    ///<param name="name">The fully qualified name of the file.</param>
    ///<param name="isCompressed">If 'true' the named file is compressed.</param>
    ///<param name="data">An exisiting data object to be used in <see cref="BinaryFile.Data"/>.</param>
    ///<param name="header">An exisiting data object to be used in <see cref="BinaryFile.Header"/>.</param>
    public BinaryFile(string name, bool isCompressed, TData data, THeader header):base(name, isCompressed, data, header){}
    #endregion

    #region ********************************** - Public  Methods  ****************
    ///<summary>
    ///Reads the data object from the given file.
    ///</summary>
    ///<param name="data">The data object to read.</param>
    ///<returns> 'true' is successful. </returns>
    public override bool ReadData(IBinaryReader data)
    { 
      // The reader itself must be a TData, not merely an IBinaryReader. A null argument also fails
      // the 'is' test, so null raises BinaryFileException here rather than reaching the base
      // class.
      if(data is TData)return base.ReadData(data);
      else
      throw new BinaryFileException(string.Format(CultureInfo.InvariantCulture, "The 'BinaryFile<{0},{1}>.ReadData' method only accepts input coming from a '{1}' object.", typeof(THeader).Name, typeof(TData).Name));
    }
    ///<summary>Reads the data object from the given file.</summary>
    ///<param name="data">The data object to read.</param>
    ///<returns> 'true' is successful. </returns>
    public virtual bool ReadData(TData data)
    { 
      // This goes straight to the base implementation, so the TData check in the IBinaryReader
      // override is not repeated. Unlike that override, a null TData is passed on to the base
      // class without being rejected.
      return base.ReadData((IBinaryReader)data);
    }
    ///<summary>Writes the data object to the given file.</summary>
    ///<param name="data">The data object to write.</param>
    public override void WriteData(IBinaryWriter data)
    { 
      // The writer must itself be a TData. As with ReadData, a null argument fails the 'is' test
      // and raises BinaryFileException.
      if(data is TData) base.WriteData(data);
      else
      throw new BinaryFileException(string.Format(CultureInfo.InvariantCulture, "The 'BinaryFile<{0},{1}>.WriteData' method only accepts input coming from a '{1}' object.", typeof(THeader).Name, typeof(TData).Name));
    }
    ///<summary>Writes the data object to the given file.</summary>
    ///<param name="data">The data object to write.</param>
    public virtual void WriteData(TData data)
    { 
      // This skips the TData check in the IBinaryWriter override. A null TData reaches the base
      // class unchecked.
      base.WriteData((IBinaryWriter)data);
    }
    #endregion
  }
  #endregion //********************************** - public class BinaryFile<THeader, TData> : BinaryFile  ****************
}
