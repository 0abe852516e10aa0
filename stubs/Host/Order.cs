// Stand-in for the host terminal's order service: it holds the trading accounts that the host side
// gives it, raising OnAccountUpdate when they change, and keeps every order sent to it.
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Enum.Services.Order;
using System;
using System.Collections.Generic;

namespace Puzzle.Predefine.Enum.Services.Order
{
    public enum OrderType
    {
        Limit,
        Market,
        Auction,
        LimitOnClose,
    }

    public enum TimeInForce
    {
        IOC,
        FOK,
    }
}

namespace Puzzle.Predefine.Domains.Services.Order
{
    public enum AccountGroupType
    {
        Single,
        Aggregated,
    }

    public enum BSType
    {
        BUY,
        SELL,
    }

    public enum OpenCloseType
    {
        AUTO,
    }

    public class TradingAccount
    {
        public string BrokerId { get; set; }
        public string AccountId { get; set; }
        public AccountGroupType AccountGroupType { get; set; }
    }

    public class OrderData
    {
        public string UserKey3 { get; set; }
        public string Strategy { get; set; }
        public string BrokerId { get; set; }
        public string AccountId { get; set; }
        public string Symbol { get; set; }
        public int OrderQty { get; set; }
        public BSType BSType { get; set; }
        public OpenCloseType OpenClose { get; set; }
        public OrderType OrderType { get; set; }
        public string DisplayPrice { get; set; }
        public TimeInForce TimeInForce { get; set; }
        public int SlicedType { get; set; }
        public int DiscloseQty { get; set; }
    }
}

namespace Puzzle.Predefine.Interfaces.Services.Order
{
    public interface IOrderService
    {
        event Action OnAccountUpdate;

        IEnumerable<TradingAccount> GetTradingAccount();

        void SendOrder(OrderData data);
    }

    public class OrderService : IOrderService
    {
        public event Action OnAccountUpdate;

        private List<TradingAccount> accounts = new List<TradingAccount>();

        public List<OrderData> Orders { get; } = new List<OrderData>();

        public IEnumerable<TradingAccount> GetTradingAccount() => accounts.ToArray();

        public void SendOrder(OrderData data) => Orders.Add(data);

        // The host side.
        public void SetAccounts(IEnumerable<TradingAccount> tradingAccounts)
        {
            accounts = new List<TradingAccount>(tradingAccounts);
            OnAccountUpdate?.Invoke();
        }
    }
}
