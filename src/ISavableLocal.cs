/// <summary>
/// A savable kept in the current world's save file. SaveFile finds every class implementing this
/// through reflection, reaches it through its static "instance" and calls these by name.
/// </summary>
public interface ISavableLocal {
	SaveDict GetSaveDictLocal();
	void LoadSaveDictLocal(SaveDict saveDict);
}
