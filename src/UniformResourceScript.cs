/*
 * Keeps uniform and helmet textures, name sprites and a sprite font in ResourceScript's serialized
 * slots, with glyphs from slot 4 on in CharacterOrder order. SpritesForString maps text to glyphs
 * through FontCharacters, a cached array that its setter clears.
 */
using UnityEngine;

public class UniformResourceScript : ResourceScript
{
	public const string CharacterOrder = "abcdefghijklmnopqrstuvwxyz0123456789";
	
	private const int UniformTextureIndex = 0;
	private const int HelmetTextureIndex = 1;
	private const int NameBackgroundSpriteIndex = 2;
	private const int NameBorderSpriteIndex = 3;
	private const int FontCharactersStartIndex = 4;
	
	public Texture2D UniformTexture {
		get { return FetchItem<Texture2D>(UniformTextureIndex); }
		set { StoreItem(UniformTextureIndex, value); }
	}
	
	public Texture2D HelmetTexture {
		get { return FetchItem<Texture2D>(HelmetTextureIndex); }
		set { StoreItem(HelmetTextureIndex, value); }
	}
	
	public Sprite NameBackground {
		get { return FetchItem<Sprite>(NameBackgroundSpriteIndex); }
		set { StoreItem(NameBackgroundSpriteIndex, value); }
	}
	
	public Sprite NameBorder {
		get { return FetchItem<Sprite>(NameBorderSpriteIndex); }
		set { StoreItem(NameBorderSpriteIndex, value); }
	}
	
	public Color NameBackgroundColor;
	public Color NameBorderColor;
		
	private Sprite[] fontCharacters;
	
	public Sprite[] FontCharacters
	{
		get {
			if (fontCharacters == null)
			{
				// Counting stops at the first empty slot, so glyphs for a, b and d with c missing
				// yield a font of 2.
				int validChars = 0;
				for (int i = 0; i < CharacterOrder.Length; i++) 
				{
					if (FetchItem<Sprite>(FontCharactersStartIndex + i) != null) validChars++;
					else break;
				}
				
				if (validChars == 0) return null;
				
				fontCharacters = new Sprite[validChars];
				for (int i = 0; i < validChars; i++) 
				{
					fontCharacters[i] = FetchItem<Sprite>(FontCharactersStartIndex + i);
				}
			}
			return fontCharacters;
		}
		set {
			// Slots beyond the new count but within the old one are nulled so a shorter font drops
			// stale glyphs; clearing the cache makes the next get rebuild.
			var oldCount = FontCharacters == null ? 0 : FontCharacters.Length;
			var newCount = value == null ? 0 : value.Length;
			
			for (int i = 0; i < newCount; i++) 
			{
				StoreItem(FontCharactersStartIndex + i, value[i]);
			}
			for (int i = newCount; i < oldCount; i++) 
			{
				StoreItem(FontCharactersStartIndex + i, null);
			}
			
			fontCharacters = null;
		}		
	}
	
	public Sprite[] SpritesForString(string text) 
	{
		if (text == null) return new Sprite[0];
		
		// Lowercasing lets capitals match. Characters outside CharacterOrder or beyond the loaded
		// glyphs get a blank new Sprite, so the result always has one sprite per character.
		var characters = text.ToLower().ToCharArray();
		var count = characters.Length;
		var sprites = new Sprite[count];
		for (int i = 0; i < count; i++)
		{
			var character = characters[i];
			var spriteIndex = CharacterOrder.IndexOf(character);
			
			if (spriteIndex < 0 || FontCharacters == null || spriteIndex >= FontCharacters.Length)
			{
				sprites[i] = new Sprite();
			}
			else
			{
				sprites[i] = FontCharacters[spriteIndex];
			}
		}
		
		return sprites;
	}
}
