/*
 * Exposes typed settings by key, where the key's type parameter fixes the returned value type. The
 * values are filled from configuration rows passed to Load.
 */
using System.Collections.Generic;
using Identity.Domain.Entities;
using Identity.Common.Configuration;

namespace Identity.Application.IServices;

public interface IAppConfigurationProvider
{
	T Get<T>(AppConfigKey.Of<T> key);

	void Load(IReadOnlyList<AppConfiguration> rows);
}
