#!/usr/bin/python3
"""Stand-in for a MongoDB server, which can't be had here: python3-mockupdb speaks the
wire protocol on localhost:27017 and python3-mongomock keeps the data and runs the
queries, for what MongoDB.Driver 2.30 sends (handshake, listDatabases, insert, find,
update, delete). The data lives in memory while it runs."""
import time, mockupdb, mongomock

store = mongomock.MongoClient()


def answer(doc, db):
    name = next(iter(doc))
    if name.lower() in ('ismaster', 'hello'):
        return {'ismaster': True, 'isWritablePrimary': True, 'minWireVersion': 0, 'maxWireVersion': 8,
                'maxBsonObjectSize': 16777216, 'maxMessageSizeBytes': 48000000, 'maxWriteBatchSize': 100000}
    if name == 'listDatabases':
        return {'databases': [{'name': n, 'sizeOnDisk': 1, 'empty': False} for n in store.list_database_names()]}
    coll = store[db][str(doc[name])] if name in ('insert', 'find', 'update', 'delete') else None
    if name == 'insert':
        coll.insert_many(doc['documents'])
        return {'n': len(doc['documents'])}
    if name == 'find':
        cursor = coll.find(doc.get('filter', {}), skip=doc.get('skip', 0), limit=abs(doc.get('limit', 0)))
        if doc.get('sort'):
            cursor = cursor.sort(list(doc['sort'].items()))
        return {'cursor': {'id': 0, 'ns': db + '.' + coll.name, 'firstBatch': list(cursor)}}
    if name == 'update':
        n = 0
        for u in doc['updates']:
            if any(k.startswith('$') for k in u['u']):
                r = (coll.update_many if u.get('multi') else coll.update_one)(u['q'], u['u'], upsert=u.get('upsert', False))
            else:
                r = coll.replace_one(u['q'], u['u'], upsert=u.get('upsert', False))
            n += r.matched_count
        return {'n': n, 'nModified': n}
    if name == 'delete':
        return {'n': sum((coll.delete_one if d.get('limit') else coll.delete_many)(d['q']).deleted_count
                         for d in doc['deletes'])}
    return {}


def respond(request):
    try:
        request.replies(answer(request.doc, request.namespace.split('.')[0]))
    except Exception as e:
        request.replies({'ok': 0, 'errmsg': str(e), 'code': 2})
    return True


server = mockupdb.MockupDB(port=27017)
server.autoresponds(respond)
server.run()
while True:
    time.sleep(3600)
