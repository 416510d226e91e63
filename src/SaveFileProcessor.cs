/*
 * Connects SaveFile to FullSerializer, so playerData is hashed before each write and checked right
 * after each read.
 */
using UnityEngine;
using System;
using FullSerializer;

public class SaveFileProcessor : fsObjectProcessor {
	public override bool CanProcess(Type type) {
		return type == typeof(SaveFile);
	}

	public override void OnBeforeSerialize(Type storageType, object instance)
	{
		SaveFile file = (SaveFile)instance;
		file.PrepareForSave();
	}

	public override void OnAfterDeserialize(Type storageType, object instance)
	{
		SaveFile file = (SaveFile)instance;
		file.PrepareForLoad();
	}
}
