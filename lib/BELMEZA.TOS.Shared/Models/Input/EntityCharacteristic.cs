/*
 * Describes a typed transaction on an entity within a session, with an effective date and an
 * override date kept as strings.
 */
namespace BELMEZA.TOS.Shared.Models.Input;

public class EntityCharacteristic
{
    public string TransactionType { get; set; } = default!;
    public string SessionId { get; set; } = default!;
    public string EntityId { get; set; } = default!;
    public string Type { get; set; } = default!;
    public string EffectiveDate { get; set; } = default!;
    public string OverrideEffectiveDate { get; set; } = default!;
}
