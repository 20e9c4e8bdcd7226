// Stand-in for Unity Gaming Services Relay (Unity.Services.Relay): in-memory allocations and join codes for this process.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unity.Services.Core;
using Unity.Services.Relay.Models;

namespace Unity.Services.Relay.Models
{
    public class Allocation
    {
        public Guid AllocationId { get; set; }
    }

    public class JoinAllocation
    {
        public Guid AllocationId { get; set; }
    }

    public struct RelayServerData
    {
        /// <summary>
        /// Keeps only the allocation id and connection type, while the real struct carries the
        /// server endpoint, keys and connection data the transport needs.
        /// </summary>
        public RelayServerData(Allocation allocation, string connectionType)
        {
            AllocationId = allocation.AllocationId;
            ConnectionType = connectionType;
        }

        public RelayServerData(JoinAllocation allocation, string connectionType)
        {
            AllocationId = allocation.AllocationId;
            ConnectionType = connectionType;
        }

        public Guid AllocationId { get; }
        public string ConnectionType { get; }
    }
}

namespace Unity.Services.Relay
{
    public class RelayServiceException : Exception
    {
        public RelayServiceException(string message) : base(message) { }
    }

    public class RelayService
    {
        class Entry
        {
            public int Max, Joined;
            public string Code;
        }

        readonly Dictionary<Guid, Entry> allocations = new();
        readonly Dictionary<string, Entry> codes = new();

        public static RelayService Instance { get; } = new();

        /// <summary>
        /// The region argument is ignored here; the service uses it to choose where the allocation
        /// is placed.
        /// </summary>
        public Task<Allocation> CreateAllocationAsync(int maxConnections, string region = null) => Run(() =>
        {
            var id = Guid.NewGuid();
            allocations[id] = new Entry { Max = maxConnections };
            return new Allocation { AllocationId = id };
        });

        public Task<string> GetJoinCodeAsync(Guid allocationId) => Run(() =>
        {
            var entry = allocations.TryGetValue(allocationId, out var e) ? e : throw new RelayServiceException("Allocation not found.");
            while (entry.Code == null)
            {
                var code = ServiceCall.Code();
                if (codes.TryAdd(code, entry)) entry.Code = code;
            }
            return entry.Code;
        });

        public Task<JoinAllocation> JoinAllocationAsync(string joinCode) => Run(() =>
        {
            var entry = codes.TryGetValue(joinCode, out var e) ? e : throw new RelayServiceException("Join code not found.");
            if (entry.Joined >= entry.Max) throw new RelayServiceException("Allocation is full.");
            entry.Joined++;
            return new JoinAllocation { AllocationId = Guid.NewGuid() };
        });

        Task<T> Run<T>(Func<T> work) => ServiceCall.Run(allocations, work);
    }
}
