// Stand-in for Brarovo.Data: the back office's entities as the data file holds them, the plugin
// interface and the sessions service.
namespace Brarovo.Data
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Brarovo.Framework.Data;

    public interface IPlugin
    {
    }

    public abstract class Entity
    {
        public Guid Id { get; set; }
        public Boolean Deleted { get; set; }
    }

    public class DepartmentEntity : Entity
    {
        public String Name { get; set; }
        public DepartmentEntity Parent { get; set; }
    }

    public class LocalizedName
    {
        public String Local { get; set; }
    }

    public class Store : Entity
    {
        public LocalizedName Name { get; set; }
        public String Code { get; set; }
        public DepartmentEntity DepartmentEntity { get; set; }

        /// <summary>
        /// The nearest department above the store: the first of its grouping nodes.
        /// </summary>
        public DepartmentEntity NpeParent
        {
            get { return DepartmentEntity; }
        }
    }

    public class ServerNode
    {
        public Boolean Chain { get; set; }
        public DepartmentEntity RmsDepartment { get; set; }
    }

    public class ServerInstance
    {
        public ServerNode CurrentNode { get; set; }
    }

    public class ExternalDocumentType
    {
        private readonly String name;

        public ExternalDocumentType(Int32 id, String name)
        {
            Id = id;
            this.name = name;
        }

        public Int32 Id { get; private set; }

        public override String ToString()
        {
            return name;
        }
    }

    public class CashSession
    {
        public Int32 Number { get; set; }
        public Guid? SessionId { get; set; }
        public DateTime? OpenDate { get; set; }
        public DateTime? CloseDate { get; set; }
    }

    public class Document
    {
        public Int32 TypeId { get; set; }
        public String Number { get; set; }
        public DateTime Date { get; set; }
        public Store Store { get; set; }
        public Decimal Sum { get; set; }
    }

    public class ServiceCall<T>
    {
        private readonly Func<T> call;

        public ServiceCall(Func<T> call)
        {
            this.call = call;
        }

        public T CallSync()
        {
            return call();
        }
    }

    public class SessionsService
    {
        /// <summary>
        /// The sessions whose operational day lies between the two dates, both included.
        /// </summary>
        public ServiceCall<List<CashSession>> GetSessionsByOperDay(DateTime from, DateTime to)
        {
            return new ServiceCall<List<CashSession>>(() => EntityManager.INSTANCE.GetAll<CashSession>()
                .Where(s => s.OpenDate.Value.Date >= from.Date && s.OpenDate.Value.Date <= to.Date).ToList());
        }
    }

    public static class ServiceClientFactory
    {
        public static readonly SessionsService SessionsService = new SessionsService();
    }
}
