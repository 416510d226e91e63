// Stand-in for the Swrve analytics SDK: SwrveComponent.Instance.SDK.ResourceManager, whose
// GetResourceAttribute hands back the default each call passes (no remote resources here).
namespace Swrve.ResourceManager
{
	public class SwrveResourceManager
	{
		public T GetResourceAttribute<T>(string resourceId, string attributeName, T defaultValue)
		{
			return defaultValue;
		}
	}
}

public class SwrveSDK
{
	public Swrve.ResourceManager.SwrveResourceManager ResourceManager { get; private set; }

	public SwrveSDK()
	{
		ResourceManager = new Swrve.ResourceManager.SwrveResourceManager();
	}
}

public class SwrveComponent
{
	static SwrveComponent instance;

	public static SwrveComponent Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new SwrveComponent();
			}
			return instance;
		}
	}

	public SwrveSDK SDK { get; private set; }

	SwrveComponent()
	{
		SDK = new SwrveSDK();
	}
}
