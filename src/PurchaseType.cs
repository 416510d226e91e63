/// <summary>
/// Names a purchase's kind, with Bank and Unknown as its two values.
/// </summary>
public enum PurchaseType {
	Bank,
	Unknown
}
