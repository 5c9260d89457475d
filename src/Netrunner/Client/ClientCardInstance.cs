using System.Collections.Generic;
using Netrunner.Protocol;

namespace Netrunner.Client
{
    /// <summary>
    /// The client's view of one card: Model and Info are null while the card is hidden from it.
    /// </summary>
    public class ClientCardInstance
    {
        public int InstanceId { get; }
        public CardInstanceModel Model { get; }
        public CardInfo Info { get; }

        public ClientCardInstance(int instanceId, CardInstanceModel model, CardDatabase db)
        {
            InstanceId = instanceId;
            Model = model;
            Info = model == null ? null : db.GetCardInfoFromName(model.Title);
        }

        public int CreditCost => Model.CreditCost;
        public List<string> Subroutines => Model.Subroutines;
    }
}
