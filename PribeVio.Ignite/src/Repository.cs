/*
 * Non-generic repository base that holds only a publicly settable unit of work; its protected
 * constructor allows construction only through subclasses.
 */
using PribeVio.Ignite.Resources;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using System.Linq.Expressions;
using Microsoft.Extensions.Logging;
using System.Dynamic;

namespace PribeVio.Ignite
{
    public abstract class Repository : IRepository
    {
        public IUnitOfWork UnitOfWork { get; set; }

        protected Repository()
        {

        }
    }
}
