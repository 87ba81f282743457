/*
 * Carries the two options a client requests in the CPIQ header, a set of InsightRequestFlags and
 * an encrypt switch, and converts them between that header, JSON and randomized test values. Parse
 * turns the header into these fields and reports whether insight output should be produced at all,
 * applying the InsightUtility defaults and overrides. CreateRequestHeaderString and
 * AppendRequestHeader produce the header on the sending side. In JSON the flags are stored under
 * key f as an integer and encrypt under key e as 1.
 */
using System;

using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;

using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;

#pragma warning disable CP1000 // do not use nameof()
#pragma warning disable CP1001 // do not use InvalidEnumArgumentException("arg", (int)arg, enumType)

namespace MivoRia.Common.Server.Insight
	{
	public class InsightRequestData: ICloneable,
												IEquatable<InsightRequestData>,
												IJsonReaderWriter,
												IRandomize
      {
      public bool Encrypt
         {
         get{ return(_encrypt); }
         set{ _encrypt=value; }
         }
		public InsightRequestFlags RequestFlags
			{
			get{ return(_requestFlags); }
			set{ _requestFlags=value; }
			}
      
      public InsightRequestData()
			{
			}
      public InsightRequestData(InsightRequestData copyFrom)
         {
         _encrypt=copyFrom._encrypt;
         _requestFlags=copyFrom._requestFlags;
         }

		public static System.Collections.Generic.IDictionary<string,RandomizeParameter> GetVersionParameters(
                  byte version,
                  System.Collections.Generic.IDictionary<string,RandomizeParameter> parameters)
			{ return(RandomizeUtility.GetVersionParameters(version,parameters,CurrentVersionValue,RandomizeVersionKey)); }

		public static string CreateRequestHeaderString(InsightRequestFlags requestFlags,bool encrypt)
			{
			// With flags 5 this yields CPIQ: {"f":5,"e":1} plus CRLF when encrypting, or CPIQ: 5
			// plus CRLF otherwise; Parse accepts both forms.
			return(encrypt ? ($"{HttpRequestHeaderKey}: {{\"{JsonKeyRequestFlags}\":{(int)requestFlags},\"{JsonKeyEncrypt}\":{1}}}\r\n") :
									($"{HttpRequestHeaderKey}: {(int)requestFlags}\r\n"));
			}

		// IJsonReaderWriter

		public object Clone()
         { return(new InsightRequestData(this)); }

      public override string ToString()
         {
			Write(out var writer);
			return(writer.ToString());
			}

		public void Write(out JsonObject writer)
			{
			var dictionary=new System.Collections.Generic.Dictionary<string,JsonObject>();

			// Default values are left out, so an object with no flags and no encryption writes an
			// empty JSON object.
			if(_requestFlags != InsightRequestFlags.None)
				dictionary[JsonKeyRequestFlags]=new JsonObject((long)_requestFlags);
			if(_encrypt)
				dictionary[JsonKeyEncrypt]=new JsonObject(_encrypt ? 1L : 0L);
			
			writer=new JsonObject(dictionary);
			}

      public void Read(JsonObject reader)
         {
         // Fields missing from the JSON keep the defaults set by Clear, and encryption is switched
         // on only by the integer 1.
         Clear();
			reader.ValidateDictionary();
			var dictionary=reader.DictionaryObject;
			if(dictionary.TryGetValue(JsonKeyRequestFlags,out var jsonObject))
				_requestFlags=(InsightRequestFlags)jsonObject.IntegerObject;
         if(dictionary.TryGetValue(JsonKeyEncrypt,out jsonObject))
				_encrypt=(1L == jsonObject.IntegerObject);
			}

		// IEquatable<T>

		public bool Equals(InsightRequestData other)
         {
			var equals=(_requestFlags.Equals(other._requestFlags) && _encrypt.Equals(other._encrypt));
			return(equals);
			}

		// IRandomize

		public void Randomize(System.Collections.Generic.IDictionary<string,RandomizeParameter> parameters)
			{
			var version=RandomizeUtility.RandomByte(parameters,RandomizeVersion);
			_requestFlags=(InsightRequestFlags)RandomizeUtility.RandomInt(parameters,RandomizeRequestFlags);
         _encrypt=RandomizeUtility.RandomBoolean(parameters,RandomizeEncrypt);
         }

      // parse:

      public bool Parse(HttpRequest request)
         {
         // A missing request, header collection or header yields null or an empty string, which
         // Parse treats as no header.
         var headerString=request?.Headers?[HttpRequestHeaderKey].ToString();
         return(Parse(headerString));
         }
		public bool Parse(string value)
         {
         Clear();
		   // Without a header, output is produced only when RespondAll is set, and then with the
		   // default flags from Clear.
		   var valid=InsightUtility.RespondAll;
         if(!string.IsNullOrEmpty(value))
				{
				valid=true;
				// When overrides are not allowed, only the header's presence counts and the
				// default flags apply.
				if(InsightUtility.AllowRequestFlagsOverride)
					{
					if(!string.IsNullOrEmpty(value))
						{
						// A plain integer such as 5 becomes the flags directly. Anything else is
						// tried as JSON, and a failure while parsing or reading it is swallowed,
						// which leaves the defaults from Clear.
						if(int.TryParse(value,out var intValue))
							{
							_requestFlags=(InsightRequestFlags)intValue;
							}
						else
							{
							try
								{
								var jsonObject=new JsonObject();
								jsonObject.Parse(value,JsonObject.StringType.Undefined,false);
								Read(jsonObject);
								}
							catch(Exception)
								{
								}
							}
						}
					}
				}
			if(valid)
            {
            // No flags means nothing to report, so the request is invalid even when a header was
            // sent; EncryptAll forces encryption only on valid requests.
            if(_requestFlags == InsightRequestFlags.None)
					valid=false;
				else if(InsightUtility.EncryptAll)
					_encrypt=true;
            }
         return(valid);
         }
      public void Clear()
         {
         _requestFlags=InsightUtility.DefaultRequestFlags;
			_encrypt=false;
         }

		public void AppendRequestHeader(HttpRequest request)
			{
			if(request == null)
				throw new ArgumentNullException("request");

			Write(out var jsonObject);
			// Always writes the JSON form, replacing any value the header already had.
			request.Headers[HttpRequestHeaderKey]=new StringValues(jsonObject.ToString());
			}

		public const string ClassName="InsightRequestData";
		public const byte CurrentVersionValue=1;
		public const string RandomizeVersionKey=ClassName+".Version";
		public const string RandomizeEncryptKey=ClassName+".Encrypt";
		public const string RandomizeRequestFlagsKey=ClassName+".RequestFlags";

		public const string HttpRequestHeaderKey="CPIQ";

		private const string JsonKeyEncrypt="e";
		private const string JsonKeyRequestFlags="f";

		private InsightRequestFlags _requestFlags;
      private bool _encrypt;

      private static readonly RandomizeParameter RandomizeVersion=new RandomizeParameter(RandomizeVersionKey,CurrentVersionValue);
		private static readonly RandomizeParameter RandomizeEncrypt=new RandomizeParameter(RandomizeEncryptKey,0,0,0,0,1);
		private static readonly RandomizeParameter RandomizeRequestFlags=new RandomizeParameter(RandomizeRequestFlagsKey,0x1,0xffff);
		}
	}
