/// <summary>
/// A savable kept in the global save file. SaveFile finds every class implementing this through
/// reflection, reaches it through its static "instance" and calls these by name.
/// </summary>
public interface ISavableGlobal {
	SaveDict GetSaveDictGlobal();
	void LoadSaveDictGlobal(SaveDict saveDict);
}
