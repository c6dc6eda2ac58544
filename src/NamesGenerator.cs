/*
 * Generates random robot names in English or, for "RU", Russian. gen_robotname copies the chosen
 * language's lists into shared static fields and picks an optional postfix. It then repeatedly
 * builds a candidate from two spliced words, sometimes shuffling its letters, breaks up long
 * consonant runs with random vowels, capitalizes it and adds the postfix, until is_good accepts
 * it. is_good reads the shared vowel list, so it relies on gen_robotname having set it first.
 */
using UnityEngine;

public class NamesGenerator : MonoBehaviour
{
	static string capitalize(string robotname)
	{
		return char.ToUpper (robotname [0]) + robotname.Substring (1);
	}
	/// <summary>
	/// Returns a new array one longer with addString at pos and later items shifted right; count--
	/// makes the loop revisit the same input item after inserting, so {"b","r","t"} with pos 2 and
	/// "a" gives {"b","r","a","t"}.
	/// </summary>
	static string[] AddtoArray(string[] inputArray, int pos, string addString ) {
		string[] outputArray = new string[inputArray.Length+1];
		int index = 0;
		bool insertedNewString = false;
		for (int count = 0; count < inputArray.Length; count++ ) {
			if ( count == pos && !insertedNewString ) {
				insertedNewString = true;
				outputArray[index] = addString;
				count--;
				index++;
			} else {
				outputArray[index] = inputArray[count];
				index++;
			}
		}
		return outputArray;
	}
	static string[] ShuffleChars (string[] chars)
	{
		for (var i=chars.Length-1; i>0; i--) {
			var j = Mathf.FloorToInt (Random.value*(i+1));
			var temp = chars [j];
			chars [j] = chars [i];
			chars [i] = temp;
		}
		return chars;
	}


	/// <summary>
	/// Accepts names of three or more characters with a vowel from the current list somewhere after
	/// the first character, so "Bot" passes and "Brr" fails.
	/// </summary>
	static bool is_good (string name)
	{
		if (name.Length < 3) {
			return false;
		}

		for (int k = 0; k < vowel.Length; k++) {
			string vch = vowel [k];
			for (int i = 1; i < name.Length; i++) {
				if (name [i] == vch [0]) {
					return true;
				}
			}
		}
		return false;
	}

    static string[] abcRU = {
        "ягуар",
        "роял",
        "терминатор",
        "киборг",
		"бот",
		"доминатор",
		"альфа",
		"марс",
		"монстр",
		"король",
		"вавилон",
		"болт",
		"один",
		"дата",
		"генератор",
		"микро",
		"машина",
		"андроид",
		"гаджет",
		"гигабит",
		"прототип",
		"бионик",
		"бадабум",
		"центурион",
		"цезар",
		"джоконда",
		"голем",
		"эмулятор",
		"кевлар",
		"пластик",
		"дрон",
		"реактор",
		"фрактал",
		"мусор",
		"ядро",
		"сенсор",
		"инструктор",
		"мотор",
		"автомат",
		"механизм",
		"кнопка"
    };

    static string[] postfixRU = {
		"I","II", "III","IV", "V", "VI", "VII", "VIII", "IX","X",
		"Омега",
		"Бета",
		"Гамма",
		"Дельта",
        "1","2", "3","4", "5", "6", "7", "8", "9","10","11","12","13",
		"3000",
		"5000",
		"7000",
		"АМП",
		"Гига",
		"К","К1","К2","К3",
		"Л","Л1","Л2","Л3",
		"АР7",
		"Крипто"
    };

    static string[] suffixesRU = {
		"тв",
		"оп",
		"ни",
		"ли",
		"кла",
		"-4","/8","-4.2"
    };

    static string[] vowelRU = {
        "а", "е", "и", "о", "у","ы","э","ю","я"
    };
    static string[] abcEN = {
		"jaguar",
		"royal",
		"terminator",
		"cyborg",
		"bot",
		"dominator",
		"alpha",
		"mars",
		"monster",
		"king",
		"vavilon",
		"bolt",
		"odin",
		"data",
		"generator",
		"micro",
		"machine",
		"android",
		"gadget",
		"gigabit",
		"prototype",
		"bionic",
		"badaboom",
		"centurion",
		"caesar",
		"jaconda",
		"golem",
		"emulator",
		"kevlar",
		"plastic",
		"drone",
		"reactor",
		"fractal",
		"garbage",
		"core",
		"sensor",
		"instructor",
		"motor",
		"automatic",
		"mechanism",
		"button"
	};

	static string[] postfixEN = {
		"I","II", "III","IV", "V", "VI", "VII", "VIII", "IX","X",
		"Omega",
		"Beta",
		"Gamma",
		"Delta",
		"1","2", "3","4", "5", "6", "7", "8", "9","10","11","12","13",
		"3000",
		"5000",
		"7000",
		"AMP",
		"Giga",
		"K","K1","K2","K3",
		"L","L1","L2","L3",
		"AR7",
		"Crypto"
	};

	static string[] suffixesEN = {
		"tv",
		"op",
		"ni",
		"li",
		"cla",
		"-4","/8","-4.2"
	};

	static string[] vowelEN = {
		"a", "e", "i", "o", "u","y"
	};
	static string[] abc;

	static string[] postfix;

	static string[] suffixes;

	static string[] vowel;

    public static string gen_robotname(string lang = "EN")
    {

		switch (lang) {
		case "RU":
			abc = abcRU;
			postfix = postfixRU;
			suffixes = suffixesRU;
			vowel = vowelRU;
			break;
		default:
			abc = abcEN;
			postfix = postfixEN;
			suffixes = suffixesEN;
			vowel = vowelEN;
			break;
		}

		string robotname = string.Empty;

		string postix;

		// About 60% of names get a postfix after a space, and about 30% of those also get an
		// uppercased tail of a suffix; for "cla", rnd2 is 0 or 1, giving "CLA" or "LA".
		if (Random.value > .4) {
			postix = ' ' + postfix [Random.Range (0, postfix.Length)];
			if (Random.value < .3) {
				string ssuf = suffixes [Random.Range (0, suffixes.Length)];
				int rnd2 = Random.Range (0, ssuf.Length - 1);
				ssuf = ssuf.Substring (rnd2, ssuf.Length - rnd2).ToUpper ();
				postix += ssuf;
			}
		} else {
			postix = string.Empty;
		}

		while (!is_good(robotname)) {

			int consCount = 0;
			int i = 0;

			string s = abc [Random.Range (0, abc.Length)];
			string f = abc [Random.Range (0, abc.Length)];
			// The integer Range excludes its upper bound, so the tail of f keeps at least two
			// letters and the head of s is 1 to Length-2 letters; "jaguar" and "king" can give
			// "jag" plus "ng", that is "jagng".
			int rnd = Random.Range (0, f.Length - 1);
			    
			    robotname = s.Substring (0, Random.Range (1, (s.Length - 1))) + f.Substring (rnd, f.Length - rnd);


				string[] bylet = new string[robotname.Length];
				for (int c = 0; c < robotname.Length; c++) {
					bylet [c] = robotname [c].ToString ();
				}

				if (Random.value < .25) {
					ShuffleChars (bylet);
				}

				// A third non-vowel in a row gets a random vowel inserted before it and i skips
				// past both, so "jagng" becomes "jagn", a vowel, then "g"; scanning stops once the
				// array reaches 15 letters.
				while (i < bylet.Length && bylet.Length < 15) {
					if (System.Array.IndexOf (vowel, bylet [i]) != -1) {
						consCount = 0;
					} else {
						consCount++;
					}
					if (consCount > 2) {
						bylet = AddtoArray (bylet, i, vowel [(Random.Range (0, vowel.Length))]);
						consCount = 0;
						i++;
					}
					i++;
				}
				robotname = string.Empty;

				for (int k = 0; k < bylet.Length; k++) {
					robotname += bylet [k];
				}



				// is_good then checks the whole string, postfix included, so the postfix can
				// supply the length and the vowel.
				robotname = capitalize (robotname) + postix;

			
			
            
        }

        
        
        return robotname;
    }
}
