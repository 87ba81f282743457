using AutoMapper;
using Autofac;
using System;
using System.ComponentModel;
using MivoRia.Agent.Domain.ValueTypes.Enumerations;
using System;

namespace MivoRia.Hawk.Agent.Dto.Converters {
  internal class AdditionalConfigurationDataFeatureConverter : ITypeConverter<global::MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces.ISyntheticNodeTest, global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IAdditionalConfigurationDataFeature>
  {
    
    
        private global::Autofac.ILifetimeScope _globalScope;
    
        public AdditionalConfigurationDataFeatureConverter ( global::Autofac.ILifetimeScope globalScope )
        {
          _globalScope = globalScope; 
        }
      
    public global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IAdditionalConfigurationDataFeature Convert ( global::MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces.ISyntheticNodeTest src, global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IAdditionalConfigurationDataFeature dst, ResolutionContext context )
    {
        if ( dst == null )
        {
          dst = _globalScope.Resolve<global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IAdditionalConfigurationDataFeature>();
        }

         if ( src == null )
         {
           return dst;
         }


          {

            var _item_dst = (global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IAdditionalConfigurationDataFeatureMutable)( dst );

            _item_dst.AdditionalConfigurationData = src.AdditionalConfigurationData;

          }

        return dst;
    }

    private T ConvertWithTypeConverter<T>( object srcValue )
    {
      if ( srcValue == null )
        return default(T);

      var converter = TypeDescriptor.GetConverter( typeof(T) );
      return (T)converter.ConvertFrom( srcValue );
    }
  }

  internal class FtpTestBitFlagsFeatureConverter : ITypeConverter<global::MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces.ISyntheticNodeTest, global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IFtpTestBitFlagsFeature>
  {
    
    
        private global::Autofac.ILifetimeScope _globalScope;
    
        public FtpTestBitFlagsFeatureConverter ( global::Autofac.ILifetimeScope globalScope )
        {
          _globalScope = globalScope; 
        }
      
    public global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IFtpTestBitFlagsFeature Convert ( global::MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces.ISyntheticNodeTest src, global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IFtpTestBitFlagsFeature dst, ResolutionContext context )
    {
        if ( dst == null )
        {
          dst = _globalScope.Resolve<global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IFtpTestBitFlagsFeature>();
        }

         if ( src == null )
         {
           return dst;
         }


          {

            var _item_dst = (global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IFtpTestBitFlagsFeatureMutable)( dst );

            _item_dst.FtpTestBitFlags = src.FtpTestBitFlags;

          }

        return dst;
    }

    private T ConvertWithTypeConverter<T>( object srcValue )
    {
      if ( srcValue == null )
        return default(T);

      var converter = TypeDescriptor.GetConverter( typeof(T) );
      return (T)converter.ConvertFrom( srcValue );
    }
  }

  internal class AlertGroupItemConverter : ITypeConverter<global::MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces.IFeederAlertGroupItem, global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IAlertGroupItem>
  {
    
    
        private global::Autofac.ILifetimeScope _globalScope;
    
        public AlertGroupItemConverter ( global::Autofac.ILifetimeScope globalScope )
        {
          _globalScope = globalScope; 
        }
      
    public global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IAlertGroupItem Convert ( global::MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces.IFeederAlertGroupItem src, global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IAlertGroupItem dst, ResolutionContext context )
    {
        if ( dst == null )
        {
          dst = _globalScope.Resolve<global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IAlertGroupItem>();
        }

         if ( src == null )
         {
           return dst;
         }


          {

            var _item_dst = (global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IAlertGroupItemMutable)( dst );

            _item_dst.AlertGroupItemBitFlags = src.AlertGroupItemBitFlags;

            _item_dst.AlertSubtypeId = src.AlertSubtypeId;

            _item_dst.AlertTriggerLevelId = src.AlertTriggerLevelId;

            _item_dst.AlertTriggerTypeId = src.AlertTriggerTypeId;

            _item_dst.AlertTypeId = src.AlertTypeId;

            _item_dst.AssociatedObjectId = src.AssociatedObjectId;

            _item_dst.FilterType = src.FilterType;

            _item_dst.FilterTypeValue = src.FilterTypeValue;

            _item_dst.Id = src.Id;

            _item_dst.IsActive = src.IsActive;

            _item_dst.MetricTypeId = src.MetricTypeId;

            _item_dst.SyntheticErrorTypeBitFlags = src.SyntheticErrorTypeBitFlags;

            _item_dst.TriggerOperatorTypeId = src.TriggerOperatorTypeId;

            _item_dst.TriggerRegexMatch = src.TriggerRegexMatch;

          }

        return dst;
    }

    private T ConvertWithTypeConverter<T>( object srcValue )
    {
      if ( srcValue == null )
        return default(T);

      var converter = TypeDescriptor.GetConverter( typeof(T) );
      return (T)converter.ConvertFrom( srcValue );
    }
  }

  internal class BandwidthThrottleSettingsConverter : ITypeConverter<global::MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces.IFeederBandwidthThrottleSettings, global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IBandwidthThrottleSettings>
  {
    
    
        private global::Autofac.ILifetimeScope _globalScope;
    
        public BandwidthThrottleSettingsConverter ( global::Autofac.ILifetimeScope globalScope )
        {
          _globalScope = globalScope; 
        }
      
    public global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IBandwidthThrottleSettings Convert ( global::MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces.IFeederBandwidthThrottleSettings src, global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IBandwidthThrottleSettings dst, ResolutionContext context )
    {
        if ( dst == null )
        {
          dst = _globalScope.Resolve<global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IBandwidthThrottleSettings>();
        }

         if ( src == null )
         {
           return dst;
         }


          {

            var _item_dst = (global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IBandwidthThrottleSettingsMutable)( dst );

            _item_dst.ChangeDate = src.ChangeDate;

            _item_dst.DownloadBitsPerSec = src.DownloadBitsPerSec;

            _item_dst.Id = src.Id;

            _item_dst.Name = src.Name;

            _item_dst.UploadBitsPerSec = src.UploadBitsPerSec;

          }

        return dst;
    }

    private T ConvertWithTypeConverter<T>( object srcValue )
    {
      if ( srcValue == null )
        return default(T);

      var converter = TypeDescriptor.GetConverter( typeof(T) );
      return (T)converter.ConvertFrom( srcValue );
    }
  }

  internal class BaseTestConverter : ITypeConverter<global::MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces.ISyntheticNodeTest, global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IBaseTest>
  {
    
    
        private global::Autofac.ILifetimeScope _globalScope;
    
        public BaseTestConverter ( global::Autofac.ILifetimeScope globalScope )
        {
          _globalScope = globalScope; 
        }
      
    public global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IBaseTest Convert ( global::MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces.ISyntheticNodeTest src, global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IBaseTest dst, ResolutionContext context )
    {
        if ( dst == null )
        {
          dst = _globalScope.Resolve<global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IBaseTest>();
        }

         if ( src == null )
         {
           return dst;
         }


          {

            var _item_dst = (global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IBaseTestMutable)( dst );

            _item_dst.Test = context.Mapper.Map<global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.ITestSettings>(src);

            _item_dst.WebHookPublishSettings = context.Mapper.Map<global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IWebHookPublishSettings>(src);

            _item_dst.TestManagement = context.Mapper.Map<global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.ITestManagement>(src);

          }

        return dst;
    }

    private T ConvertWithTypeConverter<T>( object srcValue )
    {
      if ( srcValue == null )
        return default(T);

      var converter = TypeDescriptor.GetConverter( typeof(T) );
      return (T)converter.ConvertFrom( srcValue );
    }
  }

  internal class CustomDataElementConverter : ITypeConverter<global::MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces.IFeederCustomTestDataElementFlyweight, global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.ICustomDataElement>
  {
    
    
        private global::Autofac.ILifetimeScope _globalScope;
    
        public CustomDataElementConverter ( global::Autofac.ILifetimeScope globalScope )
        {
          _globalScope = globalScope; 
        }
      
    public global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.ICustomDataElement Convert ( global::MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces.IFeederCustomTestDataElementFlyweight src, global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.ICustomDataElement dst, ResolutionContext context )
    {
        if ( dst == null )
        {
          dst = _globalScope.Resolve<global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.ICustomDataElement>();
        }

         if ( src == null )
         {
           return dst;
         }


          {

            var _item_dst = (global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.ICustomDataElementMutable)( dst );

            _item_dst.DataBitFlags = src.DataBitFlags;
            
        try {
            _item_dst.DataFormat = new global::MivoRia.Common.Shared.SafeRegex.Regex(src.DataFormat);
          }
          catch  {
             _item_dst.DataFormat = null;
          }
              ;

            _item_dst.DataType = src.DataType;

            _item_dst.Id = src.Id;

            _item_dst.InsightModuleDataType = src.InsightModuleDataType;

            _item_dst.SourceType = src.SourceType;

          }

        return dst;
    }

    private T ConvertWithTypeConverter<T>( object srcValue )
    {
      if ( srcValue == null )
        return default(T);

      var converter = TypeDescriptor.GetConverter( typeof(T) );
      return (T)converter.ConvertFrom( srcValue );
    }
  }

  internal class DnsTestConverter : ITypeConverter<global::MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces.ISyntheticNodeTest, global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IDnsTest>
  {
    
    
        private global::Autofac.ILifetimeScope _globalScope;
    
        public DnsTestConverter ( global::Autofac.ILifetimeScope globalScope )
        {
          _globalScope = globalScope; 
        }
      
    public global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IDnsTest Convert ( global::MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces.ISyntheticNodeTest src, global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IDnsTest dst, ResolutionContext context )
    {
        if ( dst == null )
        {
          dst = _globalScope.Resolve<global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IDnsTest>();
        }

         if ( src == null )
         {
           return dst;
         }


          {

            var _item_dst = (global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IDnsTestMutable)( dst );

            _item_dst.DnsQueryTypeId = src.DnsQueryTypeId;

            ((global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IBaseTestMutable)_item_dst).Test = context.Mapper.Map<global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.ITestSettings>(src);

            ((global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IBaseTestMutable)_item_dst).WebHookPublishSettings = context.Mapper.Map<global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IWebHookPublishSettings>(src);

            ((global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IBaseTestMutable)_item_dst).TestManagement = context.Mapper.Map<global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.ITestManagement>(src);

            ((global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IAdditionalConfigurationDataFeatureMutable)_item_dst).AdditionalConfigurationData = src.AdditionalConfigurationData;

          }

        return dst;
    }

    private T ConvertWithTypeConverter<T>( object srcValue )
    {
      if ( srcValue == null )
        return default(T);

      var converter = TypeDescriptor.GetConverter( typeof(T) );
      return (T)converter.ConvertFrom( srcValue );
    }
  }

  internal class EmulatedPlusTestConverter : ITypeConverter<global::MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces.ISyntheticNodeTest, global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IEmulatedPlusTest>
  {
    
    
        private global::Autofac.ILifetimeScope _globalScope;
    
        public EmulatedPlusTestConverter ( global::Autofac.ILifetimeScope globalScope )
        {
          _globalScope = globalScope; 
        }
      
    public global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IEmulatedPlusTest Convert ( global::MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces.ISyntheticNodeTest src, global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IEmulatedPlusTest dst, ResolutionContext context )
    {
        if ( dst == null )
        {
          dst = _globalScope.Resolve<global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IEmulatedPlusTest>();
        }

         if ( src == null )
         {
           return dst;
         }


          {

            var _item_dst = (global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IEmulatedPlusTestMutable)( dst );

            _item_dst.UserAgentString = src.EmulatedPlusUserAgentString;

            _item_dst.UserAgentType = src.EmulatedPlusUserAgentType;

            _item_dst.MiniHar = this.ConvertWithTypeConverter<global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.ITestHar>( src.MiniHarLogObject )
              ;

            ((global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IWebTestMutable)_item_dst).BandwidthThrottleSettings = context.Mapper.Map<global::MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces.IFeederBandwidthThrottleSettings, global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IBandwidthThrottleSettings>( src.BandwidthThrottleSettings, ((global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IWebTestMutable)_item_dst).BandwidthThrottleSettings );

            ((global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IWebTestMutable)_item_dst).RequestPostDataFormatType = src.RequestPostDataFormatType;

            ((global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IBaseTestMutable)_item_dst).Test = context.Mapper.Map<global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.ITestSettings>(src);

            ((global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IBaseTestMutable)_item_dst).WebHookPublishSettings = context.Mapper.Map<global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IWebHookPublishSettings>(src);

            ((global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IBaseTestMutable)_item_dst).TestManagement = context.Mapper.Map<global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.ITestManagement>(src);

          }

        return dst;
    }

    private T ConvertWithTypeConverter<T>( object srcValue )
    {
      if ( srcValue == null )
        return default(T);

      var converter = TypeDescriptor.GetConverter( typeof(T) );
      return (T)converter.ConvertFrom( srcValue );
    }
  }

  internal class EmulatedTestConverter : ITypeConverter<global::MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces.ISyntheticNodeTest, global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IEmulatedTest>
  {
    
    
        private global::Autofac.ILifetimeScope _globalScope;
    
        public EmulatedTestConverter ( global::Autofac.ILifetimeScope globalScope )
        {
          _globalScope = globalScope; 
        }
      
    public global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IEmulatedTest Convert ( global::MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces.ISyntheticNodeTest src, global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IEmulatedTest dst, ResolutionContext context )
    {
        if ( dst == null )
        {
          dst = _globalScope.Resolve<global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IEmulatedTest>();
        }

         if ( src == null )
         {
           return dst;
         }


          {

            var _item_dst = (global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IEmulatedTestMutable)( dst );

            ((global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IWebTestMutable)_item_dst).BandwidthThrottleSettings = context.Mapper.Map<global::MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces.IFeederBandwidthThrottleSettings, global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IBandwidthThrottleSettings>( src.BandwidthThrottleSettings, ((global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IWebTestMutable)_item_dst).BandwidthThrottleSettings );

            ((global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IWebTestMutable)_item_dst).RequestPostDataFormatType = src.RequestPostDataFormatType;

            ((global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IBaseTestMutable)_item_dst).Test = context.Mapper.Map<global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.ITestSettings>(src);

            ((global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IBaseTestMutable)_item_dst).WebHookPublishSettings = context.Mapper.Map<global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IWebHookPublishSettings>(src);

            ((global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IBaseTestMutable)_item_dst).TestManagement = context.Mapper.Map<global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.ITestManagement>(src);

          }

        return dst;
    }

    private T ConvertWithTypeConverter<T>( object srcValue )
    {
      if ( srcValue == null )
        return default(T);

      var converter = TypeDescriptor.GetConverter( typeof(T) );
      return (T)converter.ConvertFrom( srcValue );
    }
  }

  internal class FileReferenceConverter : ITypeConverter<global::MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces.IFeederFileReference, global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IFileReference>
  {
    
    
        private global::Autofac.ILifetimeScope _globalScope;
    
        public FileReferenceConverter ( global::Autofac.ILifetimeScope globalScope )
        {
          _globalScope = globalScope; 
        }
      
    public global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IFileReference Convert ( global::MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces.IFeederFileReference src, global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IFileReference dst, ResolutionContext context )
    {
        if ( dst == null )
        {
          dst = _globalScope.Resolve<global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IFileReference>();
        }

         if ( src == null )
         {
           return dst;
         }


          {

            var _item_dst = (global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IFileReferenceMutable)( dst );

            _item_dst.FileName = src.FileName;

            _item_dst.ReferenceName = src.ReferenceName;

          }

        return dst;
    }

    private T ConvertWithTypeConverter<T>( object srcValue )
    {
      if ( srcValue == null )
        return default(T);

      var converter = TypeDescriptor.GetConverter( typeof(T) );
      return (T)converter.ConvertFrom( srcValue );
    }
  }

  internal partial class FtpTestConverter : ITypeConverter<global::MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces.ISyntheticNodeTest, global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IFtpTest>
  {
    
    
        private global::Autofac.ILifetimeScope _globalScope;
    
        public FtpTestConverter ( global::Autofac.ILifetimeScope globalScope )
        {
          _globalScope = globalScope; 
        }
      
    private T ConvertWithTypeConverter<T>( object srcValue )
    {
      if ( srcValue == null )
        return default(T);

      var converter = TypeDescriptor.GetConverter( typeof(T) );
      return (T)converter.ConvertFrom( srcValue );
    }
  }

  internal class MqttTestConverter : ITypeConverter<global::MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces.ISyntheticNodeTest, global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IMqttTest>
  {
    
    
        private global::Autofac.ILifetimeScope _globalScope;
    
        public MqttTestConverter ( global::Autofac.ILifetimeScope globalScope )
        {
          _globalScope = globalScope; 
        }
      
    public global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IMqttTest Convert ( global::MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces.ISyntheticNodeTest src, global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IMqttTest dst, ResolutionContext context )
    {
        if ( dst == null )
        {
          dst = _globalScope.Resolve<global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IMqttTest>();
        }

         if ( src == null )
         {
           return dst;
         }


          {

            var _item_dst = (global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IMqttTestMutable)( dst );

            _item_dst.PublishMessage = src.PublishMessage;

            _item_dst.PublishTopic = src.PublishTopic;

            _item_dst.SubscribeTopic = src.SubscribeTopic;

            ((global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IBaseTestMutable)_item_dst).Test = context.Mapper.Map<global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.ITestSettings>(src);

            ((global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IBaseTestMutable)_item_dst).WebHookPublishSettings = context.Mapper.Map<global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IWebHookPublishSettings>(src);

            ((global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IBaseTestMutable)_item_dst).TestManagement = context.Mapper.Map<global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.ITestManagement>(src);

            ((global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IAdditionalConfigurationDataFeatureMutable)_item_dst).AdditionalConfigurationData = src.AdditionalConfigurationData;

          }

        return dst;
    }

    private T ConvertWithTypeConverter<T>( object srcValue )
    {
      if ( srcValue == null )
        return default(T);

      var converter = TypeDescriptor.GetConverter( typeof(T) );
      return (T)converter.ConvertFrom( srcValue );
    }
  }

  internal partial class PingTestConverter : ITypeConverter<global::MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces.ISyntheticNodeTest, global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IPingTest>
  {
    
    
        private global::Autofac.ILifetimeScope _globalScope;
    
        public PingTestConverter ( global::Autofac.ILifetimeScope globalScope )
        {
          _globalScope = globalScope; 
        }
      
    private T ConvertWithTypeConverter<T>( object srcValue )
    {
      if ( srcValue == null )
        return default(T);

      var converter = TypeDescriptor.GetConverter( typeof(T) );
      return (T)converter.ConvertFrom( srcValue );
    }
  }

  internal class RequestHeaderConverter : ITypeConverter<global::MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces.IFeederAssociatedRequestHeaderFlyweight, global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IRequestHeader>
  {
    
    
        private global::Autofac.ILifetimeScope _globalScope;
    
        public RequestHeaderConverter ( global::Autofac.ILifetimeScope globalScope )
        {
          _globalScope = globalScope; 
        }
      
    public global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IRequestHeader Convert ( global::MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces.IFeederAssociatedRequestHeaderFlyweight src, global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IRequestHeader dst, ResolutionContext context )
    {
        if ( dst == null )
        {
          dst = _globalScope.Resolve<global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IRequestHeader>();
        }

         if ( src == null )
         {
           return dst;
         }


          {

            var _item_dst = (global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.IRequestHeaderMutable)( dst );

            _item_dst.ChildHostPattern = src.ChildHostPattern;

            _item_dst.HeaderName = src.HeaderName;

            _item_dst.RequestHeaderTypeId = src.RequestHeaderTypeId;

            _item_dst.RequestValue = src.RequestValue;

          }

        return dst;
    }

    private T ConvertWithTypeConverter<T>( object srcValue )
    {
      if ( srcValue == null )
        return default(T);

      var converter = TypeDescriptor.GetConverter( typeof(T) );
      return (T)converter.ConvertFrom( srcValue );
    }
  }

  internal partial class SmtpTestConverter : ITypeConverter<global::MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces.ISyntheticNodeTest, global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.ISmtpTest>
  {
    
    
        private global::Autofac.ILifetimeScope _globalScope;
    
        public SmtpTestConverter ( global::Autofac.ILifetimeScope globalScope )
        {
          _globalScope = globalScope; 
        }
      
    private T ConvertWithTypeConverter<T>( object srcValue )
    {
      if ( srcValue == null )
        return default(T);

      var converter = TypeDescriptor.GetConverter( typeof(T) );
      return (T)converter.ConvertFrom( srcValue );
    }
  }

  internal partial class SshTestConverter : ITypeConverter<global::MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces.ISyntheticNodeTest, global::MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces.ISshTest>
  {
    
    
        private global::Autofac.ILifetimeScope _globalScope;
    
        public SshTestConverter ( global::Autofac.ILifetimeScope globalScope )
        {
          _globalScope = globalScope; 
        }
      
    private T ConvertWithTypeConverter<T>( object srcValue )
    {
      if ( srcValue == null )
        return default(T);

      var converter = TypeDescriptor.GetConverter( typeof(T) );
      return (T)converter.ConvertFrom( srcValue );
    }
  }
}
