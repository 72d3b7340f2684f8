/*
 * Recycles Image dots made from a prefab under one parent. Awake pre-creates _poolSize inactive
 * dots. GetObject hands out a queued dot or makes a new one when the queue is empty, and
 * ReturnObject deactivates a dot and queues it again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class IVClubGroupingDotPool : MonoBehaviour
{
	[SerializeField] protected int _poolSize;
	[SerializeField] protected GameObject _prefab;
	[SerializeField] protected Transform _parent;

	protected Queue<Image> _pool = new Queue<Image>();

	protected OnInstantiate _onInstantiate;
	protected uint _shotID;

	protected virtual void Awake()
	{
		BuildPool();
	}

	protected void BuildPool()
	{
		for (var i = 0; i < _poolSize; i++)
		{
			Image image = InstantiateObject();
			image.gameObject.SetActive(false);
			_pool.Enqueue(image);
		}
	}

	public Image GetObject()
	{
		// An empty queue creates an extra instance, so the total can exceed _poolSize; returned
		// extras then stay in the queue.
		if (_pool.Count == 0)
		{
			return InstantiateObject();
		}

		Image go = _pool.Dequeue();
		go.gameObject.SetActive(true);

		return go;
	}

	private Image InstantiateObject()
	{
		var newGo = Instantiate(_prefab, _parent);
		Image image = newGo.GetComponent<Image>();
		newGo.gameObject.SetActive(true);

		// Hook for each new instance; it does nothing unless a derived class assigns it.
		_onInstantiate?.Invoke(image);

		return image;
	}

	public void ReturnObject(Image go)
	{
		go.gameObject.SetActive(false);
		_pool.Enqueue(go);
	}

	protected delegate void OnInstantiate(Image _go);
}
