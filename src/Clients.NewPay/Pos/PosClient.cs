/*
 * Lists and creates the merchant's POS through ClientBase.Send. GetPosList is a GET with no body,
 * and CreatePos is a POST with the name; both return null if the request fails.
 */
using System.Collections.Generic;
using Clients.NewPay.Models;
using Serilog;

namespace Clients.NewPay.Pos
{
    /// <summary>
    /// Кассы торговой точки в сервисе ZendeNix.
    /// </summary>
    public class PosClient : ClientBase
    {
        public PosClient(ILogger logger, Settings settings) : base(logger, settings)
        {
        }

        public List<PosResponse> GetPosList()
        {
            return Send<List<PosResponse>>("pos/list");
        }

        public PosResponse CreatePos(string name)
        {
            return Send<PosResponse>("pos/create", new { Name = name });
        }
    }
}
