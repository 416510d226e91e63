/// <summary>
/// Store items, named as their product identifiers after the bundle id. The values run from 0 to
/// GHConst.IAP_TYPE_COUNT-1, since IAPModel casts each index to IAPItem.
/// </summary>
public enum IAPItem {
	diamonds1 = 0,
	diamonds2 = 1,
	diamonds3 = 2,
	diamonds4 = 3,
	diamonds5 = 4,
	diamonds6 = 5,
	special1 = 6,
	special2 = 7,
	removeAds = 8
}
