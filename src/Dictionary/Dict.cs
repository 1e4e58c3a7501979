using System.Collections.Generic;
using UnityEngine;

namespace Dictionary
{
	/// <summary>
	/// Read-only view over a bit-packed word graph: nodes are addressed in bits, each holding a
	/// 1-bit terminal flag, a 5-bit child count, then per child a 5-bit letter and a node index of
	/// _dictionaryBitPerNode bits.
	/// </summary>
	public class Dict : ILoggable
	{
		DictLoader _loader;

		int [] _dictionary;
		int [] _nodeIdxBitsMapping;
		int [] _startingNodeIdxBitMapping;

		int _alphabetSize;

		//we always start from the same node
		int _initialState = -1;

		// nbStates is equal to the index last written idx. the id is from 0 to nbStates-1.
		// so do not be surprised to see hardcoded offset with -1 or +1
		int _nbStates = -1;

		// size in bit of a node in the dict
		int _dictionaryBitPerNode = -1;

		// self explanatory these 4 //// will mean something when reading is performed
		int _mappingBitSize = -1;
		int _stateMappingStepSize = -1;
		int _startingAddressMappingDict = -1;

		/// <summary>
		/// Bit width of each entry in the starting-node table, and of its count field.
		/// </summary>
		int _startingNodeAddressBufferBRS = -1;
		int _nbStartingNodeToExport = -1;
		int _startingAddressStartingNodeDict = -1;


		//
		//	Constructor
		//
		public Dict()
		{
			_loader = new DictLoader();
		}

		//
		//	Init
		//
		public void Init(DictType dictType, DictCategory dictCat, int alphabetSize)
		{
            if (_loader.IsLoaded())
            {
                _loader.Unload();
            }

			_loader.Load(dictType, dictCat);
			int[] dictData = _loader.DictData;
			int[] addrData = _loader.AddrData;
			int[] startingNodeAddrData = _loader.StartingNodeAddrData;
	
			Init(dictData, addrData, startingNodeAddrData, alphabetSize);
		}

		public void Shutdown()
		{
			_dictionary = null;
			_nodeIdxBitsMapping = null;
			_startingNodeIdxBitMapping = null;
		}

		//
		//	IsWordInDict
		//
		//	Returns true if the word is in the dictionnary.
		//
		public bool IsWordInDict(string wordToCheck)
		{
			// An empty word checks only whether the initial state is terminal.
			int currentNodeIdx = _initialState;

			for (int i = 0; i < wordToCheck.Length; i++)
			{
				int letter = Utils.LetterDefines.GetLetterIndex(wordToCheck[i]);
				// Returns -1 as soon as the letter has no edge, which stops the walk.
				currentNodeIdx = GetNodeIdxFromLetter(currentNodeIdx, letter);

				if (currentNodeIdx == -1)
				{
					return false;
				}
			}

			return IsNodeAtIndexTerminal(currentNodeIdx);
		}

		//
		//	IsWordInDict_Letters
		//
		//	Returns true if the word is in the dictionnary.
		//
		//	this function assumes that "wordToCheck" ends with a '#'
		public bool IsWordInDict_Letters(int[] wordToCheck)
		{
			int i = 0;
			int currentNodeIdx = _initialState;

			// The walk stops at the '#' marker or at the end of the array, whichever comes first.
			while (i < wordToCheck.Length && wordToCheck[i] != Constants.INVALID_LETTER_CHAR)
			{
				currentNodeIdx = GetNodeIdxFromLetter(currentNodeIdx, wordToCheck[i]);
				i++;

                if (currentNodeIdx == -1)
                {
                    return false;
                }
            }
 
			return IsNodeAtIndexTerminal(currentNodeIdx);
		}

		//
		//	GetNodeAddress
		//
		//	Returns the starting address in bits of a Node in the dictionary.
		//
		public int GetNodeAddress(int nodeIdx)
		{
			if ( (_dictionary == null) || (_nodeIdxBitsMapping == null)) 
			{
				if(this.IsLogEnabled()) { this.LogError("Dict::GetNodeAddress was called but Dict isn't initialized"); }
			}

			if(nodeIdx == -1)
			{
				if(this.IsLogEnabled()) { this.LogError("Invalid Node, Impossible to find the nodeAddress from this nodeidx"); }
			}

			// IMPORTANT : this assumes that the state idx are from 0 to nbState-1
			int diffNbStates = _nbStates - nodeIdx;

			if (diffNbStates == 0) 
			{
				if(this.IsLogEnabled()) { this.LogError("This Node should never be 0 as it's not an Array Index.");}					
			}

			// store the last node adresses differently,(but with the same offsets logic) fixed width allow save on the biggest dict between 5-10 Ko
			if (diffNbStates <= _nbStartingNodeToExport) 
			{
				// Entries are stored from the highest index down: diffNbStates 1 reads the first
				// entry, 2 the second, each entry being _startingNodeAddressBufferBRS bits wide.
				return ReadFromBinary(_startingNodeIdxBitMapping, _startingAddressStartingNodeDict+ _startingNodeAddressBufferBRS * (diffNbStates - 1), _startingNodeAddressBufferBRS);
			}
			else
			{
				// Only every 2^_stateMappingStepSize-th node has a stored address; with a step
				// size of 4, node 37 reads the entry for node 32 and then walks 5 nodes forward.
				uint bitMappingIdx = (uint)(nodeIdx >> _stateMappingStepSize);
				int nodeStartingAddress = (int)(bitMappingIdx ) << _stateMappingStepSize;
				int offset = nodeIdx  - nodeStartingAddress;

				// get the address out of the first mapping buffer.
				int currentNodeAddress = ReadFromBinary(_nodeIdxBitsMapping, (int)(_startingAddressMappingDict + bitMappingIdx * _mappingBitSize), _mappingBitSize);

				//this is the node I want here , it might be offset, lets iterate to reach it
				for (int i = 0; i < offset; i++)
				{
					// terminal flag
					currentNodeAddress++;

					// nbChildren
					int childrenCount = ReadFromBinary(_dictionary, currentNodeAddress, 5);
					currentNodeAddress += 5;

					// offset to next node
					currentNodeAddress += childrenCount * (5 + _dictionaryBitPerNode);
				}

				return currentNodeAddress;
			}
		}

		//
		//	GetNextEdgeAddress
		//
		//	Returns the next edge address of the given node (nodeBitsAddress)
		//
		public int GetNextEdgeAddress(int edgeAddress)
		{
			if(edgeAddress == -1)
			{
				if(this.IsLogEnabled()) { this.LogError("Invalid edge, can't get the next edge from an invalid edgeAddr"); }
			}

			int nextAddr = -1;		
			// Edges are fixed-width, so the next edge starts one letter field plus one node index
			// further on.
			nextAddr = edgeAddress + 5 + _dictionaryBitPerNode;
			return nextAddr;
		}

		//
		//	GetLetterOfEdge
		//
		//	Return the letter (int)
		public int GetLetterOfEdge(int edgeAddress)
		{	
			int letter = Constants.INVALID_LETTER_CHAR;
			
			if(edgeAddress == -1)
			{
				if(this.IsLogEnabled()) { this.LogError("The address of the edgeAddress is invalid (-1). Impossible to get the letter of edge"); }
			}

			// No early return after the logged error, so an address of -1 is still read.
			letter = (ushort)ReadFromBinary(_dictionary, edgeAddress, 5);
			
			if(letter >= _alphabetSize)
			{
				if(this.IsLogEnabled()) { this.LogError("Invalid letter."); }
			}
			
			return letter;
		}

		//
		//	GetNodeIdxOfEdge
		//
		//	Return the nodeIdx of current edge
		public int GetNodeIdxOfEdge(int edgeAddress)
		{
			int nodeIdxOfEdge = -1;
			if (edgeAddress == -1)
			{
				if (this.IsLogEnabled()) { this.LogError("The address of the edgeAddress is invalid (-1). Impossible to get the node idx of current edge."); }			
			}

			// The node index follows the 5-bit letter of the edge.
			nodeIdxOfEdge = ReadFromBinary(_dictionary, edgeAddress+5, _dictionaryBitPerNode);

			return nodeIdxOfEdge;
		}

		//
		//	GetNodeChildrenNumber
		//
		//
		public int GetNodeChildrenNumber(int nodeAddress)
		{
			if(nodeAddress == -1)
			{
				if(this.IsLogEnabled()) { this.LogError("The current node address is invalid, impossible to get the first edge addr from this node."); }
			}

			int nbOfChildren = System.Convert.ToInt32(_alphabetSize+1);

			// The child count sits right after the 1-bit terminal flag.
			nbOfChildren = ReadFromBinary(_dictionary, nodeAddress+1, 5);
			
			if(nbOfChildren > _alphabetSize)
			{
				if(this.IsLogEnabled()) { this.LogError("Impossible value: max number of children must be less than the alphabet size."); }
			}

			if(nbOfChildren < 0)
			{
				if(this.IsLogEnabled()) { this.LogError("Number of children must be greater or equal to 0."); }
			}

			return nbOfChildren;
		}

			
	
		//
		//  GetFirstEdgeAddressFromNodeAddress
		//
		public int GetFirstEdgeAddressFromNodeAddress(int nodeAddress)
		{
			if(nodeAddress == -1)
			{
				if(this.IsLogEnabled()) { this.LogError("The current node address is invalid, impossible to get the first edge addr from this node."); }
			}
				
			int edgeAddr = nodeAddress;
			// Step over the terminal flag.
			edgeAddr++;

			if(GetNodeChildrenNumber(nodeAddress) == 0)
			{
				edgeAddr = -1;
			}
			else
			{
				// Step over the child count: the result points at the first edge's letter, where
				// GetLetterOfEdge reads it.
				edgeAddr += 5; // letter
			}		

			return edgeAddr;
		}

		//
		//  GetEdgeAddressFromNodeAddressAndLetter
		//
		//
		public int GetEdgeAddressFromNodeAddressAndLetter(int nodeAddress, char letter)
		{
			if(nodeAddress == -1)
			{
				if(this.IsLogEnabled()) { this.LogError("GetLetterEdgeAddressFromNodeAddress was called with an invalid nodeAddress"); }
			}
			if(letter == Constants.INVALID_LETTER_CHAR)
			{
				if(this.IsLogEnabled()) { this.LogError("GetLetterEdgeAddressFromNodeAddress was called with INVALID_LETTER"); }
			}

			int nbChildren = GetNodeChildrenNumber(nodeAddress);
			int edgeAddress = GetFirstEdgeAddressFromNodeAddress(nodeAddress);

			for (int i = 0; ( (i < nbChildren) && 
				              (edgeAddress != -1) && 
				              (!AreAlphabetValuesEqual(GetLetterOfEdge(edgeAddress), letter)) ) ; edgeAddress = GetNextEdgeAddress(edgeAddress), ++i)
			{
				// Reaching the last child without a match ends the search with -1.
				if ( i >= (nbChildren - 1) )
				{
					edgeAddress = -1;
					break;
				}
			}

			return edgeAddress;
		}

		//
		//	GetNodeIdxFromLetter
		//
		//	Return the nodeIdx.
		//
		public int GetNodeIdxFromLetter(int currentNodeIdx, int letter)
		{
			if(currentNodeIdx == -1)
			{
				if(this.IsLogEnabled()) { this.LogError("The current node address is Invalid, impossible to get the first edge addr from this node."); }
			}

			// Letters are masked to their low 6 bits before being compared with the 5-bit edge
			// letters.
			letter = GetLetterWithAlphabetValueOnly(letter);

			int currentNodeAddress = GetNodeAddress(currentNodeIdx);

			int bitsRead;
			int nodeIdx = -1;

			currentNodeAddress++; // ignore bool (terminal)

			// Children are scanned linearly; an index of -1 means the letter has no edge.
			int nbChildren = ReadFromBinary(_dictionary, currentNodeAddress, 5);
			currentNodeAddress += 5;


			for (int i = 0; i < nbChildren; i++)
			{
				// letter

				bitsRead = ReadFromBinary(_dictionary, currentNodeAddress, 5);
				currentNodeAddress += 5;

				if (bitsRead == letter)
				{
					// nodeIdx
					nodeIdx = ReadFromBinary(_dictionary, currentNodeAddress, _dictionaryBitPerNode);
					break;
				}
				else
				{
					currentNodeAddress += _dictionaryBitPerNode;
				}
			}

			return nodeIdx;
		}

		//
		//	GetNodeAddress
		//	
		//	Returns the starting address in bits
		//	of a Node in the dictionnary from current node index and a letter.
		//
		public int GetNodeAddressFromLetter(int currentNodeIdx, int letter)
		{
			if (currentNodeIdx == -1)
			{
				if (this.IsLogEnabled()) { this.LogError("Invalid Node, impossible to get the node addr from letter."); }
			}

			int nodeIdx = GetNodeIdxFromLetter(currentNodeIdx, letter);
			if (nodeIdx == -1)
			{
				return -1;
			}
			
			return GetNodeAddress(nodeIdx);
		}

		// 
		//	IsNodeAtAddressTerminal
		//
		//	Returns true if the node is terminal.
		//
		public bool IsNodeAtAddressTerminal(int nodeBitsAddress)
		{
			int isEmptyWordAllowed = ReadFromBinary(_dictionary, nodeBitsAddress, 1);

            bool toRet = isEmptyWordAllowed >= 1 ? true : false;
            return toRet; 
		}

		//
		//	IsNodeAtIndexTerminal()
		//
		//	Returns true if the node is terminal.
		//	Identical to IsNodeAtAddressTerminal() but takes state Index in input.
		//
		public bool IsNodeAtIndexTerminal(int nodeIdx)
		{
			int nodeAddress = GetNodeAddress(nodeIdx);
			bool isTerminal = IsNodeAtAddressTerminal(nodeAddress);

			return isTerminal;
		}

		public int GetInitialStateAddress()
		{
			return GetNodeAddress(_initialState);
		}

		// This expects the values to be a 5 bit so the first 26 letters should be fine
		public static int GetLetterWithAlphabetValueOnly(int letter)
		{
			return (letter & Constants.LETTER_ALPHABET_VALUE_MASK); // we only keep the 6 lower bits
		}

		//
		//	Private
		//

		//
		//	Init
		//
		private void Init(int[] dictData, int[] addrData, int[] startingNodeAddrData, int alphabetSize)
		{
			_alphabetSize = alphabetSize;
			// from Loader

			_dictionary = dictData;
			_nodeIdxBitsMapping = addrData;
			_startingNodeIdxBitMapping = startingNodeAddrData;

			if(this.IsLogEnabled())
			{
				if(_dictionary == null || _nodeIdxBitsMapping == null || _startingNodeIdxBitMapping == null)
				{ this.LogError("Invalid source!");}
			}

			// read the encoding parameters
			int dictionaryHeaderOffset = 0;

			// The header starts with a 20-bit length, followed by two blocks of that many bits
			// that are skipped here; the encoding parameters come after them.
			int allLettersBalizesSizeInbit = ReadFromBinary(_dictionary, 0, 20);
			dictionaryHeaderOffset = 20 + allLettersBalizesSizeInbit + allLettersBalizesSizeInbit;
			
			_dictionaryBitPerNode = ReadFromBinary(_dictionary, dictionaryHeaderOffset, 5);
			dictionaryHeaderOffset += 5;

			// The next two fields are as wide as a node index, so the node width must be read
			// before them.
			_nbStates = ReadFromBinary(_dictionary, dictionaryHeaderOffset, _dictionaryBitPerNode);
			dictionaryHeaderOffset += _dictionaryBitPerNode;

			_initialState = ReadFromBinary(_dictionary, dictionaryHeaderOffset, _dictionaryBitPerNode);
			dictionaryHeaderOffset += _dictionaryBitPerNode;


			int mappingHeaderOffset = 0;

			_mappingBitSize = ReadFromBinary(_nodeIdxBitsMapping, mappingHeaderOffset, 5);
			mappingHeaderOffset += 5;

			_stateMappingStepSize = ReadFromBinary(_nodeIdxBitsMapping, mappingHeaderOffset, 10);
			mappingHeaderOffset += 10;

			// Mapping entries start right after the 5-bit and 10-bit header fields.
			_startingAddressMappingDict = mappingHeaderOffset;

			int startingNodeOffset = 0;

			_startingNodeAddressBufferBRS = ReadFromBinary(_startingNodeIdxBitMapping, startingNodeOffset, 5);
			startingNodeOffset += 5;

			// The count field is itself _startingNodeAddressBufferBRS bits wide, so the width is
			// read first.
			_nbStartingNodeToExport = ReadFromBinary(_startingNodeIdxBitMapping, startingNodeOffset, _startingNodeAddressBufferBRS);
			startingNodeOffset += _startingNodeAddressBufferBRS;

			_startingAddressStartingNodeDict = startingNodeOffset;
			
		}

		//
		//	ReadFromBinary
		//
		private static int ReadFromBinary(int[] buffer, int startingBitsAddress, int bitsToReadNbr)
		{
			// The buffer is indexed in 32-bit words: bit address 70 reads word 2 from bit offset
			// 6.
			int dataBufferIdx = startingBitsAddress >> 5;
			int dataBufferStartOffset = startingBitsAddress - (dataBufferIdx << 5);

			int bitsLeftInDataBuffer = 32 - dataBufferStartOffset;
			if (bitsToReadNbr <= bitsLeftInDataBuffer) {
				//we want values from bit dataBufferStartOffset
				//we want only the first bitsToReadNbr, the rest is to zero out
				int cleanLeftShift = bitsLeftInDataBuffer - bitsToReadNbr;
				int cleanRightShift = 32 - bitsToReadNbr;
				uint ret = (uint)buffer[dataBufferIdx];

				// Shifting left and then logically right, as uint, keeps only the requested bits,
				// counted from the low end of the word.
				ret = ret << cleanLeftShift;
				ret = ret >> cleanRightShift;
				return (int)ret;
			} else {
				// we are holding the high bytes
				int bitCountInNextByte = bitsToReadNbr - bitsLeftInDataBuffer;
				// A field that crosses a word boundary is read in two parts; the low bits of the
				// field come from the current word and the rest from the next word, shifted above
				// them.
				int hi = ReadFromBinary (buffer, startingBitsAddress, bitsLeftInDataBuffer);
				int low = ReadFromBinary (buffer, startingBitsAddress + bitsLeftInDataBuffer, bitCountInNextByte);

				low = low << bitsLeftInDataBuffer;
				return  hi | low;
			}
		}

		//
		//	AreAlphabetValuesEqual
		//
		//	Return true if letter1 == letter2
		private static bool AreAlphabetValuesEqual(int letter1, int letter2)
		{
			return GetLetterWithAlphabetValueOnly(letter1) == GetLetterWithAlphabetValueOnly(letter2);
		}
	}
}
