// The project's service reference to the CRM 2011 Organization service (Organization.svc/web), in the
// form of generated service-reference code: the service contract and its client over the WCF client
// (System.ServiceModel.Http / Primitives). As in Silverlight, each XxxAsync call raises its
// XxxCompleted event on the SynchronizationContext of the calling thread (with none, on a worker
// thread). Only the operations that the project's code calls.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace ERDDiagram.CrmSdk
{
    /// <summary>
    /// The three service known types let these values ride in object-typed slots of any operation,
    /// such as an EntityFilters value in a request's Parameters, or EntityMetadata and a collection
    /// of them in a response's Results.
    /// </summary>
    [ServiceContract(Namespace = Namespaces.Services, ConfigurationName = "CrmSdk.IOrganizationService")]
    [ServiceKnownType(typeof(EntityFilters))]
    [ServiceKnownType(typeof(EntityMetadata))]
    [ServiceKnownType(typeof(ObservableCollection<EntityMetadata>))]
    public interface IOrganizationService
    {
        /// <summary>
        /// With AsyncPattern the Begin/End pair forms one Execute operation; Action and ReplyAction
        /// must equal the service's SOAP actions, and a fault with the FaultContract's action
        /// surfaces as a FaultException&lt;OrganizationServiceFault&gt;.
        /// </summary>
        [OperationContract(AsyncPattern = true, Action = Namespaces.Services + "/IOrganizationService/Execute", ReplyAction = Namespaces.Services + "/IOrganizationService/ExecuteResponse")]
        [FaultContract(typeof(OrganizationServiceFault), Action = Namespaces.Services + "/IOrganizationService/ExecuteOrganizationServiceFaultFault", Name = "OrganizationServiceFault", Namespace = Namespaces.Contracts)]
        IAsyncResult BeginExecute(OrganizationRequest request, AsyncCallback callback, object asyncState);

        /// <summary>
        /// Paired with BeginExecute by its name, so it needs no attribute of its own.
        /// </summary>
        OrganizationResponse EndExecute(IAsyncResult result);

        [OperationContract(AsyncPattern = true, Action = Namespaces.Services + "/IOrganizationService/Retrieve", ReplyAction = Namespaces.Services + "/IOrganizationService/RetrieveResponse")]
        [FaultContract(typeof(OrganizationServiceFault), Action = Namespaces.Services + "/IOrganizationService/RetrieveOrganizationServiceFaultFault", Name = "OrganizationServiceFault", Namespace = Namespaces.Contracts)]
        IAsyncResult BeginRetrieve(string entityName, Guid id, ColumnSet columnSet, AsyncCallback callback, object asyncState);

        Entity EndRetrieve(IAsyncResult result);

        /// <summary>
        /// The query is declared as QueryBase; a QueryExpression gets through by the known type
        /// declared on QueryBase.
        /// </summary>
        [OperationContract(AsyncPattern = true, Action = Namespaces.Services + "/IOrganizationService/RetrieveMultiple", ReplyAction = Namespaces.Services + "/IOrganizationService/RetrieveMultipleResponse")]
        [FaultContract(typeof(OrganizationServiceFault), Action = Namespaces.Services + "/IOrganizationService/RetrieveMultipleOrganizationServiceFaultFault", Name = "OrganizationServiceFault", Namespace = Namespaces.Contracts)]
        IAsyncResult BeginRetrieveMultiple(QueryBase query, AsyncCallback callback, object asyncState);

        EntityCollection EndRetrieveMultiple(IAsyncResult result);

        [OperationContract(AsyncPattern = true, Action = Namespaces.Services + "/IOrganizationService/Update", ReplyAction = Namespaces.Services + "/IOrganizationService/UpdateResponse")]
        [FaultContract(typeof(OrganizationServiceFault), Action = Namespaces.Services + "/IOrganizationService/UpdateOrganizationServiceFaultFault", Name = "OrganizationServiceFault", Namespace = Namespaces.Contracts)]
        IAsyncResult BeginUpdate(Entity entity, AsyncCallback callback, object asyncState);

        /// <summary>
        /// Returns nothing, so UpdateAsync has no results to hand to its completion.
        /// </summary>
        void EndUpdate(IAsyncResult result);
    }

    /// <summary>
    /// Wraps the object array produced by the client's end delegate, together with the error,
    /// cancel flag and user state of the call.
    /// </summary>
    public class ExecuteCompletedEventArgs : AsyncCompletedEventArgs
    {
        private object[] results;

        public ExecuteCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public OrganizationResponse Result
        {
            get
            {
                // Throws instead of returning when the call failed (a TargetInvocationException
                // wrapping Error) or was cancelled (InvalidOperationException), so handlers check
                // e.Error before reading Result.
                base.RaiseExceptionIfNecessary();
                // Index 0 holds what EndExecute returned, placed there by the end delegate in
                // ExecuteAsync.
                return ((OrganizationResponse)(this.results[0]));
            }
        }
    }

    public class RetrieveCompletedEventArgs : AsyncCompletedEventArgs
    {
        private object[] results;

        public RetrieveCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public Entity Result
        {
            get
            {
                // As in ExecuteCompletedEventArgs, an error or cancellation throws here instead of
                // returning.
                base.RaiseExceptionIfNecessary();
                return ((Entity)(this.results[0]));
            }
        }
    }

    public class RetrieveMultipleCompletedEventArgs : AsyncCompletedEventArgs
    {
        private object[] results;

        public RetrieveMultipleCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public EntityCollection Result
        {
            get
            {
                base.RaiseExceptionIfNecessary();
                return ((EntityCollection)(this.results[0]));
            }
        }
    }

    public partial class OrganizationServiceClient : ClientBase<IOrganizationService>, IOrganizationService
    {
        /// <summary>
        /// Binding and endpoint address come from the caller, not from configuration.
        /// </summary>
        public OrganizationServiceClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public event EventHandler<ExecuteCompletedEventArgs> ExecuteCompleted;

        public event EventHandler<RetrieveCompletedEventArgs> RetrieveCompleted;

        public event EventHandler<RetrieveMultipleCompletedEventArgs> RetrieveMultipleCompleted;

        /// <summary>
        /// Plain AsyncCompletedEventArgs: Update has no result, only an error or cancellation to
        /// report.
        /// </summary>
        public event EventHandler<AsyncCompletedEventArgs> UpdateCompleted;

        /// <summary>
        /// Explicit implementations keep the Begin/End methods off the public surface; each
        /// forwards to the channel ClientBase creates, and the XxxAsync methods reach them through
        /// the interface.
        /// </summary>
        IAsyncResult IOrganizationService.BeginExecute(OrganizationRequest request, AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginExecute(request, callback, asyncState);
        }

        OrganizationResponse IOrganizationService.EndExecute(IAsyncResult result)
        {
            return base.Channel.EndExecute(result);
        }

        /// <summary>
        /// InvokeAsync gets the begin delegate, the argument array, an end delegate that packs the
        /// return value into an object array, and a completion callback; the request travels as
        /// inValues[0]. The state passed last is null, so handlers always see a null UserState and
        /// cannot tell overlapping calls apart by it.
        /// </summary>
        public void ExecuteAsync(OrganizationRequest request)
        {
            base.InvokeAsync(
                (inValues, callback, asyncState) => ((IOrganizationService)this).BeginExecute((OrganizationRequest)inValues[0], callback, asyncState),
                new object[] { request },
                result => new object[] { ((IOrganizationService)this).EndExecute(result) },
                state =>
                {
                    // InvokeAsync hands the completion callback its InvokeAsyncCompletedEventArgs
                    // as the state object.
                    InvokeAsyncCompletedEventArgs e = (InvokeAsyncCompletedEventArgs)state;
                    // With no handler attached, the response and any error are dropped without a
                    // trace.
                    if (this.ExecuteCompleted != null)
                        this.ExecuteCompleted(this, new ExecuteCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
                },
                null);
        }

        IAsyncResult IOrganizationService.BeginRetrieve(string entityName, Guid id, ColumnSet columnSet, AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginRetrieve(entityName, id, columnSet, callback, asyncState);
        }

        Entity IOrganizationService.EndRetrieve(IAsyncResult result)
        {
            return base.Channel.EndRetrieve(result);
        }

        /// <summary>
        /// The argument array's order must match the casts in the begin delegate: index 0 the
        /// entity name, 1 the boxed Guid, 2 the column set.
        /// </summary>
        public void RetrieveAsync(string entityName, Guid id, ColumnSet columnSet)
        {
            base.InvokeAsync(
                (inValues, callback, asyncState) => ((IOrganizationService)this).BeginRetrieve((string)inValues[0], (Guid)inValues[1], (ColumnSet)inValues[2], callback, asyncState),
                new object[] { entityName, id, columnSet },
                result => new object[] { ((IOrganizationService)this).EndRetrieve(result) },
                state =>
                {
                    InvokeAsyncCompletedEventArgs e = (InvokeAsyncCompletedEventArgs)state;
                    if (this.RetrieveCompleted != null)
                        this.RetrieveCompleted(this, new RetrieveCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
                },
                null);
        }

        IAsyncResult IOrganizationService.BeginRetrieveMultiple(QueryBase query, AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginRetrieveMultiple(query, callback, asyncState);
        }

        EntityCollection IOrganizationService.EndRetrieveMultiple(IAsyncResult result)
        {
            return base.Channel.EndRetrieveMultiple(result);
        }

        /// <summary>
        /// Same flow as ExecuteAsync, with the query as the only argument.
        /// </summary>
        public void RetrieveMultipleAsync(QueryBase query)
        {
            base.InvokeAsync(
                (inValues, callback, asyncState) => ((IOrganizationService)this).BeginRetrieveMultiple((QueryBase)inValues[0], callback, asyncState),
                new object[] { query },
                result => new object[] { ((IOrganizationService)this).EndRetrieveMultiple(result) },
                state =>
                {
                    InvokeAsyncCompletedEventArgs e = (InvokeAsyncCompletedEventArgs)state;
                    if (this.RetrieveMultipleCompleted != null)
                        this.RetrieveMultipleCompleted(this, new RetrieveMultipleCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
                },
                null);
        }

        IAsyncResult IOrganizationService.BeginUpdate(Entity entity, AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginUpdate(entity, callback, asyncState);
        }

        void IOrganizationService.EndUpdate(IAsyncResult result)
        {
            base.Channel.EndUpdate(result);
        }

        /// <summary>
        /// The end delegate still calls EndUpdate, so a fault or transport error is thrown there
        /// and reaches the handler as e.Error.
        /// </summary>
        public void UpdateAsync(Entity entity)
        {
            base.InvokeAsync(
                (inValues, callback, asyncState) => ((IOrganizationService)this).BeginUpdate((Entity)inValues[0], callback, asyncState),
                new object[] { entity },
                result =>
                {
                    ((IOrganizationService)this).EndUpdate(result);
                    // There is no return value to pack, and the completion callback never reads
                    // Results.
                    return null;
                },
                state =>
                {
                    InvokeAsyncCompletedEventArgs e = (InvokeAsyncCompletedEventArgs)state;
                    if (this.UpdateCompleted != null)
                        this.UpdateCompleted(this, new AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
                },
                null);
        }
    }
}
