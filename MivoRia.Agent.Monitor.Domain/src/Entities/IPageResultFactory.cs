/*
 * Creates a page result from an existing page result.
 */
namespace MivoRia.Agent.Monitor.Domain.Entities;
public interface IPageResultFactory {
	IPageResult Create(IPageResult otherPageResult);
	}
