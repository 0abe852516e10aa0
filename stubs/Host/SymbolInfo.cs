// Stand-in for the host terminal's symbol-info service: the widget only listens for its updates.
using System;

namespace Puzzle.Predefine.Interfaces.Services
{
    public interface ISymbolInfoService
    {
        event Action SymbolInfoUpdate;
    }

    public class SymbolInfoService : ISymbolInfoService
    {
        public event Action SymbolInfoUpdate;
    }
}
