/*
 * Ten calls for page data, entity metadata, solutions and the stored diagram. Each reports through
 * a callback that pairs a result with an Exception. Six of them also return a value directly: a
 * collection, one entity or the diagram string. GetData, SaveDiagramData and the two deletes
 * return nothing.
 */
using System;
using System.Collections.ObjectModel;
using ERDDiagram.ViewModel;

namespace ERDDiagram.Model
{
    /// <summary>
    /// What the view model asks of the CRM server; DataService answers it through the Organization
    /// service.
    /// </summary>
    public interface IDataService
    {
        void GetData(Action<DataItem, Exception> callback);
        ObservableCollection<EntityClass> GetEntities(Action<EntityClass, Exception> callback);
        EntityClass GetEntity(string LogicalName, bool IncludeRelationships, string SchemaName, Action<EntityClass, Exception> callback);
        string GetDiagramData(string DiagramID, Action<DataItem, Exception> callback);
        void SaveDiagramData(string DiagramID, string Data, Action<EntityClass, Exception> callback);
        void DeleteEntity(string EntityID, Action<EntityClass, Exception> callback);
        void DeleteField(string entityName, string attribute, Action<EntityClass, Exception> callback);
        ObservableCollection<SolutionClass> GetSolutions(Action<SolutionClass, Exception> callback);
        ObservableCollection<EntityClass> GetEntitiesBySolution(Guid solutionID, Action<EntityClass, Exception> callback);
        EntityClass GetEntityById(Guid entityId, Action<EntityClass, Exception> callback);
    }
}
