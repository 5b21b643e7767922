/*
 * Plain data object pairing a Guid identifier with a name.
 */
namespace APIModels.CYNOREN
{
    public class AbbonamentoVm
    {
        public Guid Id { get; set; }
        public string Nome { get; set; }
    }
}
