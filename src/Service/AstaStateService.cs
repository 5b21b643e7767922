/*
 * Keeps the last retrieved auctions in memory and raises OnChange whenever SetAste replaces them,
 * so subscribers can refresh.
 */
using APIModels.Aste;

namespace AsteCrawler.Service
{
    public class AstaStateService
    {
        public List<Asta> Aste { get; private set; } = new List<Asta>();
        public event Action OnChange;

        public void SetAste(List<Asta> aste)
        {
            Aste = aste;
            NotifyStateChanged();
        }

        private void NotifyStateChanged() => OnChange?.Invoke();
    }
}
