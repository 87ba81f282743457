/*
 * Converts a deserialized collection of synthetic node tests into a new list of base tests by
 * mapping each item through the injected internal data mapper, keeping the input order.
 */
using System.Collections.Generic;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Validators;
using MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Hawk.Agent.Dto.Interfaces;
using MivoRia.Hawk.Agent.Dto.Internal;
using MivoRia.Hawk.Agent.Serializer.Interfaces;

namespace MivoRia.Hawk.Agent.Dto.Models
{
	internal class BaseTestDto : BaseDto<ICollection<ISyntheticNodeTest>, ICollection<IBaseTest>>, IBaseTestDto
	{
		protected IInternalDataMapper Mapper { get; }

		public BaseTestDto(ISerializer serializer, IValidator<ISyntheticNodeTest> validator, IInternalDataMapper mapper)
			: base(serializer, validator)
		{
			Mapper = mapper;
		}

		protected override ICollection<IBaseTest> Convert(ICollection<ISyntheticNodeTest> test)
		{
			ICollection<IBaseTest> tests = new List<IBaseTest>();

			// An empty collection yields an empty list, and a null one throws when foreach starts.
			foreach (var item in test)
			{
				tests.Add(Mapper.MapData(item));
			}

			return tests;
		}
	}
}
